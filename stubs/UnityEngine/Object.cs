// Stand-in for the Unity engine's object model: objects, game objects, components and transforms.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		internal bool mDestroyed;

		public virtual string name { get; set; }

		public static void Destroy(Object obj)
		{
			// Destroys at once in this stub; Unity's Destroy waits until after the current frame's
			// Update.
			DestroyImmediate(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (obj == null)
			{
				return;
			}
			GameObject go = obj as GameObject;
			if (go != null)
			{
				foreach (Component child in go.GetComponentsInChildren<Transform>(true))
				{
					if (child.gameObject != go)
					{
						DestroyImmediate(child.gameObject);
					}
				}
				foreach (Component component in go.mComponents.ToArray())
				{
					DestroyImmediate(component);
				}
				go.transform.parent = null;
				GameObject.sAll.Remove(go);
			}
			Component comp = obj as Component;
			if (comp != null)
			{
				comp.gameObject.mComponents.Remove(comp);
				PlayerLoop.Call(comp, "OnDestroy");
			}
			obj.mDestroyed = true;
		}

		/// <summary>
		/// Does nothing here; Unity keeps the object alive across scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object obj)
		{
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.mDestroyed;
			bool bNull = (object)b == null || b.mDestroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object obj)
		{
			return obj != null;
		}

		public override bool Equals(object other)
		{
			return this == other as Object;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	public class GameObject : Object
	{
		internal static readonly List<GameObject> sAll = new List<GameObject>();
		internal readonly List<Component> mComponents = new List<Component>();
		private bool mActiveSelf = true;

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			sAll.Add(this);
		}

		public Transform transform { get; private set; }
		public bool isStatic { get; set; }

		public bool activeInHierarchy
		{
			get { return mActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		/// <summary>
		/// Only sets the flag here; Unity also sends OnEnable or OnDisable to the object's
		/// components.
		/// </summary>
		public void SetActive(bool value)
		{
			mActiveSelf = value;
		}

		public T AddComponent<T>() where T : Component
		{
			T component = (T)Activator.CreateInstance(typeof(T), true);
			component.gameObject = this;
			mComponents.Add(component);
			PlayerLoop.Add(component);
			PlayerLoop.Call(component, "Awake");
			return component;
		}

		public T GetComponent<T>()
		{
			foreach (Component component in mComponents)
			{
				if (component is T)
				{
					return (T)(object)component;
				}
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> found = new List<T>();
			Collect(found, includeInactive);
			return found.ToArray();
		}

		private void Collect<T>(List<T> found, bool includeInactive)
		{
			foreach (Component component in mComponents)
			{
				if (component is T)
				{
					found.Add((T)(object)component);
				}
			}
			for (int i = 0; i < transform.childCount; i++)
			{
				GameObject child = transform.GetChild(i).gameObject;
				if (includeInactive || child.activeInHierarchy)
				{
					child.Collect(found, includeInactive);
				}
			}
		}

		public static GameObject Find(string name)
		{
			return sAll.Find(go => go.name == name && go.activeInHierarchy);
		}

		public void SendMessage(string methodName, object value)
		{
			foreach (Component component in mComponents.ToArray())
			{
				PlayerLoop.Call(component, methodName, value);
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return gameObject.GetComponentsInChildren<T>();
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
	}

	public class Transform : Component
	{
		private Transform mParent;
		private readonly List<Transform> mChildren = new List<Transform>();

		public Vector3 localPosition = Vector3.zero;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return mParent; }
			// Keeps localPosition as it is; Unity's parent setter keeps the world position and
			// changes localPosition to match.
			set
			{
				if ((object)mParent != null)
				{
					mParent.mChildren.Remove(this);
				}
				mParent = value;
				if ((object)value != null)
				{
					value.mChildren.Add(this);
				}
			}
		}

		public int childCount { get { return mChildren.Count; } }

		public Transform GetChild(int index)
		{
			return mChildren[index];
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				// Uses position and scale only; Unity's matrix also includes rotation.
				Matrix4x4 local = Matrix4x4.TS(localPosition, localScale);
				return mParent == null ? local : mParent.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get { return localToWorldMatrix.inverse; }
		}
	}
}
