/*
 * Full-screen reveal for a room; it spins its light rays and closes on any tap or on back. The tap
 * recognizer is created and registered with TouchKit each time the panel shows, and removed when
 * it hides.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RevealPanel : Panel
{
    [SerializeField]
    private Image lightRays = null;

    #region GESTURES

    private TKTapRecognizer tapRecognizer;

    private void ConfigureTap()
    {
        this.tapRecognizer = new TKTapRecognizer();
        this.tapRecognizer.gestureRecognizedEvent += (delegate (TKTapRecognizer obj)
        {
            this.Hide();
        });

        TouchKit.addGestureRecognizer(this.tapRecognizer);
    }
    #endregion

    public string roomNumber;

    public void ShowForRoom(string roomNumber)
    {
        this.roomNumber = roomNumber;
        this.Show();
    }

    protected override void OnShow()
    {
        base.OnShow();

        this.ConfigureTap();
    }

    protected override void OnHide()
    {
        TouchKit.removeGestureRecognizer(this.tapRecognizer);

        base.OnHide();
    }

    private void Update()
    {
        if (lightRays != null)
        {
            // Rotate the light rays
            this.lightRays.transform.Rotate(0.0f, 0.0f, -50.0f * Time.unscaledDeltaTime);
        }
    }

    public override void OnBackPressed()
    {
        Hide();
    }
}
