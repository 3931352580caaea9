// Stand-in for Unity 4's UnityEngine.Matrix4x4 (engine value type; only TRS, e.g. for GUI.matrix).
namespace UnityEngine
{
	public struct Matrix4x4
	{
		public float m00, m01, m02, m03;
		public float m10, m11, m12, m13;
		public float m20, m21, m22, m23;
		public float m30, m31, m32, m33;

		/// Translation * rotation * scale.
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			Vector3 cx = q * new Vector3(s.x, 0f, 0f);
			Vector3 cy = q * new Vector3(0f, s.y, 0f);
			Vector3 cz = q * new Vector3(0f, 0f, s.z);
			Matrix4x4 m = new Matrix4x4();
			m.m00 = cx.x; m.m01 = cy.x; m.m02 = cz.x; m.m03 = pos.x;
			m.m10 = cx.y; m.m11 = cy.y; m.m12 = cz.y; m.m13 = pos.y;
			m.m20 = cx.z; m.m21 = cy.z; m.m22 = cz.z; m.m23 = pos.z;
			m.m33 = 1f;
			return m;
		}
	}
}
