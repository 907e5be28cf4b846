/*
 * Keeps a fixed array of inactive copies of one prefab and activates and returns the first
 * inactive copy. CreatePool must run before GetObject, which returns null when every copy is
 * active.
 */
using UnityEngine;


public class Pool : MonoBehaviour {

	private GameObject[] ObjectPool;
	private GameObject ObjectToPool;

	public void CreatePool(GameObject ObjectToPool, int numberOfObjects) {
		ObjectPool = new GameObject[numberOfObjects];

		this.ObjectToPool = ObjectToPool;

		for (int i = 0; i < ObjectPool.Length; i++) {
			ObjectPool[i] = GameObject.Instantiate(ObjectToPool);
			ObjectPool[i].SetActive(false);
		}
	}

	public GameObject GetObject() {
		for (int i = 0; i < ObjectPool.Length; i++) {
			if (ObjectPool[i]) {
				if (ObjectPool[i].activeSelf == false) {
					ObjectPool[i].SetActive(true);
					return ObjectPool[i];
				}
			} else {
				// A destroyed entry is refilled with a new inactive copy, which this call then
				// passes over.
				ObjectPool[i] = GameObject.Instantiate(ObjectToPool);
				ObjectPool[i].SetActive(false);
			}
		}

		return null;
	}
}
