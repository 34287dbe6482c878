/*
 * Extends BetterSingleton so the first instance to register is detached to the scene root when
 * MakeParent is true and is kept across scene loads.
 */
using UnityEngine;

public class PersistentSingleton<Ty> : BetterSingleton<Ty> where Ty : MonoBehaviour
{
	protected virtual bool MakeParent { get { return true; } }
	protected override void Register()
	{
		if (InstanceIsNull)
		{
			if (MakeParent)
			{
				var t = transform;
				var parent = t.root;
				// DontDestroyOnLoad acts only on root objects, so the object is detached first.
				if (t != parent) t.SetParent(null);
			}

			DontDestroyOnLoad(gameObject);
		}

		base.Register();
	}
}
