/*
 * Billboard 3D text that turns to face the main camera every frame. Once Animate is called, it
 * fades in, holds, fades out and destroys its GameObject. With default arguments this takes 0.5 s
 * in, a 1 s hold and 0.5 s out, two seconds in all.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;

public class FloatingTextPopup : MonoBehaviour
{
    [SerializeField]
    private TextMeshPro floatingText = null;

    void Start ()
    {
        LookAtCamera (Camera.main);
    }

    private void Update ()
    {
        LookAtCamera (Camera.main);
    }

    private void LookAtCamera (Camera camera = null)
    {
        if (camera == null)
        {
            camera = Camera.main;
        }

        Vector3 v = camera.transform.position - transform.position;

        Quaternion rot = Quaternion.LookRotation (v);

        transform.rotation = rot;
        // LookRotation aims the forward axis at the camera; the 180° turn about Y flips it so the
        // readable side of the text faces the viewer.
        transform.Rotate (0f, 180.0f, 0f);
    }

    public void SetText (string text)
    {
        if (floatingText == null)
        {
            return;
        }
        floatingText.text = text;
    }

    public void Animate (float duration = 0.5f)
    {
        StartCoroutine (FadeEffect (duration));
    }

    private IEnumerator AnimateFloatingXP (float duration = 1f, float fade = 0.5f)
    {
        yield return new WaitForSeconds (duration);
        DOTween.ToAlpha (() => floatingText.color, x => floatingText.color = x, 0f, fade);
        yield return new WaitForSeconds (fade);
        GameObject.Destroy (gameObject);
    }

    public IEnumerator FadeEffect (float fade)
    {
        Color tmpColor = floatingText.color;
        tmpColor.a = 0f;
        floatingText.color = tmpColor;
        // Alpha is forced to 0 first, so the tween always starts from fully transparent.
        DOTween.ToAlpha (() => floatingText.color, x => floatingText.color = x, 1f, fade);
        yield return new WaitForSeconds (fade);
        StartCoroutine (AnimateFloatingXP ());
    }
}
