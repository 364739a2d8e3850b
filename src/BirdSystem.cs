/*
 * Spawns a fixed flock of Bird instances from a prefab and scatters them over the world grid. Each
 * frame, while Settings.Birds is on, it steps them with a clamped time step. The public fields are
 * tuning values that reach each bird through the this reference passed to UpdateBird.
 */
using UnityEngine;

public class BirdSystem : MonoBehaviour {

	public GameObject BirdPrefab;
	private Bird[] birds;
	public Transform Bounds;
	public float drag = 1f;
	public float attractRadius = 15f;
	public float attract = 1f;
	public float repelRadius = 5f;
	public float repel = 2f;
	public float alignRadius = 10f;
	public float align = 1f;
	public float maxSpeed = 5f;
	public float rotDrag = 10f;
	public float rotAlign = 10f;


	public float unroll = 1f;

	public int numBirds = 10;

	bool birdsOn = true;
	// Use this for initialization
	void Start () {
		birds = new Bird[numBirds];
		for (int i = 0; i < numBirds; ++i) {
			GameObject bird = (GameObject)Instantiate(BirdPrefab);
			birds[i] = bird.GetComponent<Bird>();
		}
		// Only the prefab is hidden. The copies were instantiated while it was still active, so
		// they stay active.
		BirdPrefab.SetActive(false);
		Reset ();

	}

	public void Reset () {
		for (int i = 0; i < numBirds; ++i) {
			birds[i].SetPosition(new Vector3(Random.Range(0, World.inst.GridWidth), 1f, Random.Range(0, World.inst.GridHeight)));
			birds[i].Reset();
		}
	}
	
	// Update is called once per frame
	void Update () {
        // Bird activation is switched only when the setting flips, not on every frame.
        if(birdsOn != Assets.Settings.inst.Birds)
        {
            birdsOn = Assets.Settings.inst.Birds;
            for (int i = 0; i < numBirds; ++i)
            {
                birds[i].gameObject.SetActive(birdsOn);
            }
        }

        if(birdsOn)
        {
            float dt = Time.deltaTime;
            // Clamped to 0.001–0.1 s, so a 0.25 s frame hitch advances the flock by only 0.1 s.
            dt = Mathf.Clamp(dt, 0.001f, 0.1f);
            for (int i = 0; i < numBirds; ++i)
            {
                birds[i].UpdateBird(dt, birds, this, Bounds);
            }
        }

	}
}
