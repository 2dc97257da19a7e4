// Stand-in for the Unity engine, which can't be had here: plain data, no rendering, only what the
// game calls. A GameObject tree, renderers that keep what they are given, and the math helpers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z = 0){ this.x = x; this.y = y; this.z = z; }
		public static Vector3 operator *(Vector3 v, float f){ return new Vector3(v.x*f, v.y*f, v.z*f); }
	}
	
	public struct Quaternion {
		public static Quaternion identity;
	}
	
	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a){ this.r = r; this.g = g; this.b = b; this.a = a; }
	}
	
	public struct RaycastHit {
		public Vector3 point;
	}
	
	public static class Physics {
		// No colliders exist in the stand-in, so a ray hits nothing.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask){
			hitInfo = new RaycastHit();
			return false;
		}
	}
	
	public static class Mathf {
		public const float PI = (float) Math.PI;
		public static float Cos(float f){ return (float) Math.Cos(f); }
		public static float Sin(float f){ return (float) Math.Sin(f); }
		public static float Acos(float f){ return (float) Math.Acos(f); }
		public static float Asin(float f){ return (float) Math.Asin(f); }
		public static float Atan2(float y, float x){ return (float) Math.Atan2(y, x); }
		public static float Sqrt(float f){ return (float) Math.Sqrt(f); }
		public static float Pow(float f, float p){ return (float) Math.Pow(f, p); }
		public static float Abs(float f){ return Math.Abs(f); }
		public static float Min(float a, float b){ return Math.Min(a, b); }
		public static float Max(float a, float b){ return Math.Max(a, b); }
		public static float Sign(float f){ return f >= 0 ? 1 : -1; }
		public static float Clamp(float value, float min, float max){ return Math.Clamp(value, min, max); }
		public static int FloorToInt(float f){ return (int) Math.Floor(f); }
	}
	
	public static class Debug {
		public static void Log(object message){ Console.WriteLine(message); }
		public static void LogWarning(object message){ Console.WriteLine("Warning: " + message); }
	}
	
	public static class Random {
		private static System.Random random = new System.Random();
		public static float value { get { return (float) random.NextDouble(); } }
	}
	
	public static class Time {
		// Set by the host before each frame.
		public static float deltaTime;
	}
	
	public class Material {
		public Color color;
	}
	
	public class Sprite {
		public string name;
	}
	
	public class Mesh {
		public Vector3[] vertices;
		public int[] triangles;
	}
	
	public class Component {
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public Component copy(){ return (Component) MemberwiseClone(); }
	}
	
	public class MonoBehaviour : Component {}
	
	public class Renderer : Component {
		public bool enabled = true;
		public Material material;
	}
	
	public class SpriteRenderer : Renderer {
		public Sprite sprite;
	}
	
	public class MeshRenderer : Renderer {}
	
	public class MeshFilter : Component {
		public Mesh mesh;
	}
	
	public class LineRenderer : Renderer {
		public float widthMultiplier = 1;
		private Vector3[] positions = new Vector3[0];
		public int numPositions { get { return positions.Length; } set { positions = new Vector3[value]; } }
		public void SetPosition(int index, Vector3 position){ positions[index] = position; }
		public void SetPositions(Vector3[] newPositions){ positions = (Vector3[]) newPositions.Clone(); }
		public Vector3 GetPosition(int index){ return positions[index]; }
	}
	
	public class Transform : Component {
		public Vector3 position;
		public Vector3 localScale = new Vector3(1, 1, 1);
		public List<Transform> children = new List<Transform>();
		private Transform parentTransform;
		
		public Transform parent {
			get { return parentTransform; }
			set {
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
			}
		}
		
		public Transform FindChild(string name){ return children.Find(child => child.gameObject.name == name); }
	}
	
	public class GameObject {
		public string name;
		public Transform transform = new Transform();
		public bool activeSelf { get; private set; } = true;
		private List<Component> components = new List<Component>();
		
		public GameObject(string name = "GameObject"){
			this.name = name;
			transform.gameObject = this;
		}
		
		public void SetActive(bool value){ activeSelf = value; }
		
		public T AddComponent<T>() where T : Component, new(){ return (T) add(new T()); }
		
		private Component add(Component component){
			component.gameObject = this;
			components.Add(component);
			return component;
		}
		
		public T GetComponent<T>(){ return components.OfType<T>().FirstOrDefault(); }
		
		// This object's components first, then each child's, in child order.
		public T[] GetComponentsInChildren<T>(){
			return components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>())).ToArray();
		}
		
		/// <summary>
		/// The rotation argument is ignored here, while Unity's Instantiate applies it to the
		/// clone.
		/// </summary>
		public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation){
			GameObject clone = original.copy(null);
			clone.transform.position = position;
			return clone;
		}
		
		public static GameObject Instantiate(GameObject original, Transform parent){ return original.copy(parent); }
		
		// A destroyed object leaves the scene: detached from its parent and inactive.
		public static void Destroy(GameObject obj){
			obj.transform.parent = null;
			obj.SetActive(false);
		}
		
		// A deep copy: the object, its components and its children.
		private GameObject copy(Transform parent){
			GameObject clone = new GameObject(name);
			clone.activeSelf = activeSelf;
			clone.transform.position = transform.position;
			clone.transform.localScale = transform.localScale;
			clone.transform.parent = parent;
			foreach(Component component in components){
				// Each component is a shallow MemberwiseClone, so its fields still point at the
				// original's objects and children. Unity's Instantiate instead points references
				// inside the copied hierarchy at the copies.
				clone.add(component.copy());
			}
			foreach(Transform child in transform.children){
				child.gameObject.copy(clone.transform);
			}
			return clone;
		}
	}
}

namespace UnityEngine.UI {
	public class Text : Component {
		public string text;
	}
}
