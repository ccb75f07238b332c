/*
 * Moves and rotates the object back and forth forever. It travels between its starting local pose
 * and that pose shifted by positionOffset and rotated by eulerRotation, easing in and out on each
 * leg. Start is a coroutine: it records both ends, can wait a random 0 to 3 seconds first, then
 * runs one MoveObject leg per direction in turn.
 */
using UnityEngine;
using System.Collections;

namespace com.galrarex.fx
{
	 [AddComponentMenu("FX/Move Ping-Pong")]
	public class FxLightMove : MonoBehaviour
	{
		public Vector3 positionOffset;
		public Vector3 eulerRotation;
		public float speed = 10;
		public bool randomStartOffset = true;

		IEnumerator Start ()
		{
			Vector3 pointA = transform.localPosition;
			Quaternion rotA = transform.localRotation;
			Vector3 pointB = pointA + positionOffset;
			Quaternion rotB = rotA * Quaternion.Euler( eulerRotation );

			if ( randomStartOffset ) {
				yield return new WaitForSeconds(Random.Range(0,3.0f));
			}

			while ( true ) {
				// Each leg takes 10/speed seconds, so the default speed of 10 gives one second per
				// leg.
				yield return StartCoroutine( MoveObject( transform, pointA, pointB, rotA, rotB, 10.0f/speed ) );
				yield return StartCoroutine( MoveObject( transform, pointB, pointA, rotB, rotA, 10.0f/speed ) );
			}
		}
		
		IEnumerator MoveObject (Transform thisTransform, Vector3 startPos, Vector3 endPos, Quaternion startRot, Quaternion endRot, float time)
		{
			float i = 0.0f;
			// rate turns frame time into progress: with time 1 s and a 0.02 s frame, i grows by
			// 0.02 per frame.
			float rate = 1.0f/time;
			while ( i < 1.0f ) {
				i += Time.deltaTime * rate;
				thisTransform.localPosition = Vector3.Lerp (startPos, endPos, Easing.EaseInOut(i, EaseType.Quad) );
				thisTransform.localRotation = Quaternion.Lerp( startRot, endRot, Easing.EaseInOut(i, EaseType.Quad) );
				yield return null;
			}
		}
	}
}
