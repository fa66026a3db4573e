// Plain stand-in for the Unity engine (UnityEngine): renderers, text meshes measured from their text, an
// orthographic camera looking along +z, box colliders and the raycast against them. Not Unity: no drawing.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Bounds
	{
		public Vector3 size;
	}

	public class Renderer : Component
	{
		public bool enabled = true;

		public Bounds bounds
		{
			get
			{
				Bounds b = new Bounds();
				TextMesh text = GetComponent<TextMesh>();
				if (text == null) return b;
				string[] lines = text.text.Split('\n');
				int longest = 0;
				foreach (string line in lines)
					longest = System.Math.Max(longest, line.Length);
				Vector3 scale = transform.lossyScale * text.characterSize;
				// Width is just the longest line's length times 0.1, so every character, including
				// a space, measures the same; Unity measures the font's glyphs.
				b.size = new Vector3(longest * TextMesh.advance * scale.x, lines.Length * TextMesh.lineHeight * scale.y, 0);
				return b;
			}
		}
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	[RequireComponent(typeof(Renderer))]
	public class TextMesh : Component
	{
		public const float advance = 0.1f;
		public const float lineHeight = 0.2f;
		public string text = string.Empty;
		public float characterSize = 1;
		public TextAnchor anchor = TextAnchor.MiddleCenter;
	}

	public class AudioClip : Object { }

	public struct Ray
	{
		public Vector3 origin, direction;
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Collider collider;
	}

	public class Camera : Behaviour
	{
		static Camera first;
		public float orthographicSize = 5;

		public Camera() { if (!first) first = this; }

		/// <summary>
		/// Returns the first Camera ever constructed, whereas Unity returns an enabled camera
		/// tagged MainCamera.
		/// </summary>
		public static Camera main { get { return first; } }

		public Ray ScreenPointToRay(Vector3 position)
		{
			float h = 2 * orthographicSize, w = h * Screen.width / Screen.height;
			Vector3 o = transform.position + new Vector3((position.x / Screen.width - 0.5f) * w, (position.y / Screen.height - 0.5f) * h, 0);
			return new Ray { origin = o, direction = new Vector3(0, 0, 1) };
		}
	}

	public class Collider : Component
	{
		internal static List<Collider> all = new List<Collider>();
		public Collider() { all.Add(this); }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			float nearest = float.MaxValue;
			foreach (BoxCollider box in Collider.all.FindAll(c => c is BoxCollider && c && c.gameObject.activeInHierarchy))
			{
				Vector3 s = Vector3.Scale(box.transform.lossyScale, box.size) / 2;
				Vector3 c = box.transform.position + Vector3.Scale(box.transform.lossyScale, box.center);
				float front = c.z - s.z;
				// Treats every ray as pointing along +z from its origin and hits only box
				// colliders, unlike Unity, which follows the ray's direction.
				if (System.Math.Abs(ray.origin.x - c.x) > s.x || System.Math.Abs(ray.origin.y - c.y) > s.y || front < ray.origin.z || front >= nearest)
					continue;
				nearest = front;
				hitInfo = new RaycastHit { point = new Vector3(ray.origin.x, ray.origin.y, front), collider = box };
			}
			return hitInfo.collider != null;
		}
	}

	public static class Gizmos
	{
		public static Color color;
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}
}
