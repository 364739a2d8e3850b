/*
 * Holds an image's pixel width and height with its raw pixel bytes.
 */
using UnityEngine;

public class ImageData
{
	public int width;
	public int height;
	public byte[] pixelData;
}
