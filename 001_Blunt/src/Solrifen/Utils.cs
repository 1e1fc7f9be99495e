/*
 * Math and mesh helpers plus scalar and 2D values that ease toward a target over frames. Rotation
 * builds a 4x4 matrix that rotates within the plane of two chosen axes. ApplyWorldTransform bakes
 * an object's transform into a copy of its mesh through ApplyTransform and then resets the
 * transform.
 */
using UnityEngine;
using System.Linq;

namespace Solrifen
{
	public static class Utils {
		public static Matrix4x4 Rotation(int i, int j, float a)
		{
			float c = Mathf.Cos(a);
			float s = Mathf.Sin(a);
			return Rotation(i, j, c, s);
		}
		
		/// <summary>
		/// Writes cos and sin into the identity at rows and columns i and j. For example, i=0, j=1
		/// and a=π/2 give c=0 and s=1, so the x axis maps onto y.
		/// </summary>
		public static Matrix4x4 Rotation(int i, int j, float c, float s)
		{
			Matrix4x4 matrix = Matrix4x4.identity;
			matrix[i, i] = c;
			matrix[i, j] = -s;
			matrix[j, i] = s;
			matrix[j, j] = c;
			return matrix;
		}

		public static void ApplyWorldTransform(GameObject obj)
		{
			Transform t = obj.GetComponent<Transform>();
			MeshFilter mf = obj.GetComponent<MeshFilter>();
			// The shared mesh is copied first so other objects using it are left unchanged.
			Mesh mesh = Object.Instantiate<Mesh>(mf.sharedMesh);
			mf.sharedMesh = ApplyTransform(mesh, t.localToWorldMatrix);
			t.position = Vector3.zero;
			t.rotation = Quaternion.identity;
			t.localScale = Vector3.one;
		}


		public static Mesh ApplyTransform(Mesh mesh, Matrix4x4 transform)
		{
			mesh.vertices = mesh.vertices.Select(v => transform.MultiplyPoint(v)).ToArray();
			// Normals use the inverse transpose so they stay perpendicular to surfaces under
			// non-uniform scale; tangents follow the plain transform and keep w, their handedness
			// sign.
			Matrix4x4 normalTransform = transform.inverse.transpose;
			if (mesh.normals != null) mesh.normals = mesh.normals.Select(n => normalTransform.MultiplyVector(n).normalized).ToArray();
			if (mesh.tangents != null) mesh.tangents = mesh.tangents
				.Select(t => {
					Vector3 xyz = transform.MultiplyVector(new Vector3(t.x, t.y, t.z)).normalized;
					return new Vector4(xyz.x, xyz.y, xyz.z, t.w);
				}).ToArray();

			return mesh;
		}



	}

	/// <summary>
	/// Eases value toward target by a fraction velocity*deltaTime of the remaining gap on each
	/// GetValue call. For example, velocity 5 at dt 0.02 moves it 10% closer.
	/// </summary>
	public class SmoothValue
	{
		public float target;
		float value;
		float velocity = 0.1f;

		public SmoothValue(float value, float velocity)
		{
			this.value = target = value;
			this.velocity = velocity;
		}

		public bool IsMoving()
		{
			return Mathf.Abs(target - value) > 0.0001f;
		}

		/// <summary>
		/// Each call advances the state, so calling it twice in one frame moves it twice.
		/// </summary>
		public float GetValue()
		{
			if (value != target)
			{
				value = Mathf.Lerp(value, target, velocity * Time.deltaTime);
			}

			return value;
		}

		/// <summary>
		/// Measures the change made by this one advance of the value.
		/// </summary>
		public float GetDelta()
		{
			float a = value;
			return (GetValue()) - a;
		}
	}

	public class SmoothValue2
	{
		SmoothValue x, y;
		public SmoothValue2(Vector2 value, float velocity)
		{
			x = new SmoothValue(value.x, velocity);
			y = new SmoothValue(value.y, velocity);
		}

		public Vector2 target
		{
			get
			{
				return new Vector2(x.target, y.target);
			}
			set
			{
				x.target = value.x;
				y.target = value.y;
			}
		}

		public bool IsMoving()
		{
			return x.IsMoving() || y.IsMoving();
		}

		public Vector2 GetValue()
		{
			return new Vector2(x.GetValue(), y.GetValue());
		}

		public Vector2 GetDelta()
		{
			return new Vector2(x.GetDelta(), y.GetDelta());
		}
	}


}
