/*
 * Destroys itself the next time it is enabled after Shown has been called, or when Die is called.
 */
using UnityEngine;

public class UITapPaw : MonoBehaviour
{
    bool played = false;

    void Shown()
    {
        played = true;
    }

	void OnEnable()
	{
        if(played)
        {
            TorvaRa.MKLog.Log("DESTROYING FTU HAND: " + transform.parent.name);
            Destroy(gameObject);
        }
	}

	public void Die()
	{
		Destroy(gameObject);
	}
}
