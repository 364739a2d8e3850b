using UnityEngine;
using DG.Tweening;

/// <summary>
/// Recycles objects through a free list. Alloc is called on a prefab and either reuses a released
/// instance or clones the prefab. Release returns an instance to its prefab's list, or destroys
/// objects that came from no pool.
/// </summary>
public class PooledObject : Tickable {
    private PooledObject prefab;
    /// <summary>
    /// On a prefab this is the head of its list of released instances; on an instance it links to
    /// the next released one.
    /// </summary>
    private PooledObject next;

    public PooledObject PoolPrefab { get { return prefab; } }

    public bool IsPooledInstance { get { return prefab != null; } }

    virtual public void Init() {}
    virtual public void Shutdown() {}

    public PooledObject Alloc(Vector3 position) {
        return Alloc(position, Quaternion.identity);
    }

    public PooledObject Alloc(Vector3 position, Quaternion rotation) {
        PooledObject obj = null;
        if (next != null) {
            obj = next;
            next = obj.next;
            obj.next = null;
            obj.transform.position = position;
            obj.transform.rotation = rotation;
            obj.gameObject.SetActive(true);
        } else {
            obj = (PooledObject)Instantiate(this);
            obj.transform.position = position;
            // A fresh clone already carries the prefab's rotation, so an identity request leaves
            // that rotation in place, while a reused instance is always set to the given rotation.
            if (rotation != Quaternion.identity) obj.transform.rotation = rotation;
            obj.prefab = this;
        }

        obj.Init();
        return obj;
    }

    public void Release() {

        // Inactive means already released, so a second call does not push the same object onto the
        // list twice.
        if (!this.gameObject.activeSelf) { // Are we already released?
            return;
        }
        Shutdown();

        // Kill any active tween on the game object or any component
        // on the game object.
        DG.Tweening.DOTween.Kill(this.gameObject, false);
        foreach (var c in this.GetComponents<Component>()) {
            DG.Tweening.DOTween.Kill(c, false);
        }

        if (prefab != null) {
            transform.parent = null;
            gameObject.SetActive(false);
            next = prefab.next;
            prefab.next = this;
        } else if (gameObject) {
            gameObject.SetActive(false);
            Destroy(gameObject);
        }
    }
}
