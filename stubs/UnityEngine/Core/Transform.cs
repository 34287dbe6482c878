// Stand-in for the Unity engine's Transform: no registry serves Unity.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Position, rotation and scale relative to the parent, and the children in sibling order.</summary>
	public partial class Transform : Component, IEnumerable
	{
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent
		{
			get => parentTransform;
			set => SetParent(value, true);
		}

		public Transform root => parentTransform == null ? this : parentTransform.root;
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

		public Vector3 position
		{
			get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
			set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
			set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
		}

		public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

		public Vector3 eulerAngles
		{
			get => rotation.eulerAngles;
			set => rotation = Quaternion.Euler(value);
		}

		public Vector3 localEulerAngles
		{
			get => localRotation.eulerAngles;
			set => localRotation = Quaternion.Euler(value);
		}

		public Vector3 forward => rotation * Vector3.forward;

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				var local = Matrix4x4.TRS(localPosition, localRotation, localScale);
				return parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
			}
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			point = localRotation * Vector3.Scale(localScale, point) + localPosition;
			return parentTransform == null ? point : parentTransform.TransformPoint(point);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			if (parentTransform != null)
				point = parentTransform.InverseTransformPoint(point);
			return Divide(Quaternion.Inverse(localRotation) * (point - localPosition), localScale);
		}

		private static Vector3 Divide(Vector3 a, Vector3 b) =>
			new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);

		public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));
		public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
		public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			var q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void LookAt(Transform target) => rotation = Quaternion.LookRotation(target.position - position, Vector3.up);

		public void SetParent(Transform p) => SetParent(p, true);

		/// <summary>With worldPositionStays the world position, rotation and (as far as it can) scale are kept.</summary>
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, parentTransform))
				return;
			for (var t = p; t != null; t = t.parentTransform)
				if (ReferenceEquals(t, this))
					return;
			Vector3 pos = position, scale = lossyScale;
			var rot = rotation;
			bool was = gameObject.activeInHierarchy;
			var scene = root.gameObject.sceneData;
			parentTransform?.children.Remove(this);
			parentTransform = p;
			if (p != null)
				p.children.Add(this);
			else
				gameObject.sceneData = scene;
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				localScale = p == null ? scale : Divide(scale, p.lossyScale);
			}
			EngineHost.ActiveChanged(gameObject, was);
		}

		internal void Detach()
		{
			parentTransform?.children.Remove(this);
			parentTransform = null;
		}

		/// <summary>
		/// A root gives 0 here and SetSiblingIndex below leaves a root where it is, whereas Unity
		/// reports and changes a root's place among its scene's root objects.
		/// </summary>
		public int GetSiblingIndex() => parentTransform == null ? 0 : parentTransform.children.IndexOf(this);

		public void SetSiblingIndex(int index)
		{
			if (parentTransform == null)
				return;
			var list = parentTransform.children;
			list.Remove(this);
			list.Insert(Math.Clamp(index, 0, list.Count), this);
		}

		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		/// <summary>A child by name, or by a path of names separated by '/'.</summary>
		public Transform Find(string n)
		{
			var t = this;
			foreach (var part in n.Split('/'))
			{
				t = t.children.Find(c => c.gameObject.name == part);
				if (t == null)
					return null;
			}
			return t;
		}

		internal virtual void CopyFrom(Transform source)
		{
			localPosition = source.localPosition;
			localRotation = source.localRotation;
			localScale = source.localScale;
		}

		/// <summary>Puts replacement in this one's place (AddComponent of a RectTransform).</summary>
		internal Transform ReplaceWith(Transform replacement)
		{
			var go = gameObject;
			go.comps.Remove(replacement);
			go.comps[go.comps.IndexOf(this)] = replacement;
			replacement.CopyFrom(this);
			replacement.parentTransform = parentTransform;
			if (parentTransform != null)
				parentTransform.children[GetSiblingIndex()] = replacement;
			replacement.children.AddRange(children);
			foreach (var child in children)
				child.parentTransform = replacement;
			destroyed = true;
			return replacement;
		}
	}
}
