/*
 * Singleton holding the inspector-assigned toy list and looking toys up by id. The first instance
 * to wake keeps Instance.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ToysManager : MonoBehaviour
{
	public static ToysManager Instance { get; private set; }

	[SerializeField]
	private List<ToyItem> toys;
	public List<ToyItem> Toys 
	{ 
		get
		{
			return toys;
		}
	}
	private void Awake()
	{
		if (Instance != null)
		{
			return;
		}

		Instance = this;
	}

	public ToyItem GetToyItemFromId(string toyId)
	{
		if(string.IsNullOrEmpty(toyId))
		{
			return null;
		}

		// Returns the first toy in list order with a matching id, or null when none matches or the
		// id is null or empty.
		return toys.FirstOrDefault(x => x.ToyId == toyId);
	}
}
