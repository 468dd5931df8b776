/*
 * Scrolls this object left every frame and recycles each child rail piece whose world x falls
 * below endPoint by moving it ahead of the others.
 */
using UnityEngine;

public class TestRail : MonoBehaviour {
	Transform[] railPieces;
	public float speed = 5f;
	public float distance = 2.5f;
	public int endPoint = -8;

	void Start() {
		railPieces = new Transform[transform.childCount];
		for (int i = 0; i < railPieces.Length; i++)
		{
			railPieces[i] = transform.GetChild(i);
		}
	}

	void Update () {
		transform.Translate(Vector3.left * speed * Time.deltaTime);
		for (int i = 0; i < railPieces.Length; i++)
		{
			if (railPieces[i].transform.position.x < endPoint)
			{
				ChangePiece(railPieces[i]);
			}
		}
	}

	public void ChangePiece(Transform outPiece) {
		// This jumps the piece forward by the whole track length: with 4 pieces and distance 2.5,
		// it moves 10 units right.
		outPiece.Translate(Vector3.right * distance * railPieces.Length);
	}
}
