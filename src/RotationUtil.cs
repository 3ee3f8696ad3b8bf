/*
 * Applies an extra angle about a world axis to Euler angles and returns the new Euler angles.
 */
using UnityEngine;

public static class RotationUtil {
	public static Vector3 RotateMyEuler(Vector3 eulerAngles, Vector3 axis, float aditionalAngle) {
		var rotation = Quaternion.Euler(eulerAngles);
		var quatAdd = Quaternion.AngleAxis(aditionalAngle, axis);
		return (quatAdd * rotation).eulerAngles;
	}
}
