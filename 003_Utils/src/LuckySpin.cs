/*
 * Spins a prize wheel to a reward index from LuckySpinManager. SpinWheel picks the index and the
 * total angle. A coroutine then turns the z rotation along a randomly chosen curve, driving the
 * pin animation and the sounds. At the end it snaps to the final angle and reports the index to
 * the stored delegate.
 */
using System.Collections;
using System.Collections.Generic;
using TorvaRa;
using UnityEngine;


public class LuckySpin : MonoBehaviour
{
    [SerializeField]
    List<AnimationCurve> animationCurves;


    private bool spinning;
    /// <summary>
    /// Holds 3 to 5, since integer Random.Range excludes its maximum; each turn adds 0.75 s to the
    /// spin.
    /// </summary>
    private int randomTime;
    private int itemNumber;


	[SerializeField] private Animator pinAnimator;

    private CompletionDelegate completionDelegate;
    public delegate void CompletionDelegate(int position);


    void Start()
    {
        spinning = false;
    }
    private bool IsSpecial(LuckySpinManager.LuckySpinReward reward)
    {
        return reward.type == LuckySpinManager.LuckySpinRewardType.Cat ||
                reward.type == LuckySpinManager.LuckySpinRewardType.Furniture ||
                reward.type == LuckySpinManager.LuckySpinRewardType.Gems;
    }

    /// <summary>
    /// Special means Cat, Furniture or Gems. With ChanceSpecial 20, rolls of 80 to 99 pick a
    /// special. An empty group yields index 0.
    /// </summary>
    private int GetRandomWeightedReward()
    {
        var specials = new List<int>();
        var normals = new List<int>();
        var count = 0;
        foreach (var reward in LuckySpinManager.Instance.Rewards)
        {
            if (IsSpecial(reward))
            {
                specials.Add(count);
            }
            else
            {
                normals.Add(count);
            }
            ++count;
        }

        var chance = Random.Range(0, 100);
        if (chance >= 100 - PlayerDataManager.Instance.LuckySpin.ChanceSpecial)
        {
            return specials.Count > 0 ? specials[Random.Range(0, specials.Count)] : 0;
        }
        else
        {
            return normals.Count > 0 ? normals[Random.Range(0, normals.Count)] : 0;
        }
    }

    /// <summary>
    /// Only a negative forcedPosition draws a random reward; the default 0 lands on index 0. The
    /// delegate is replaced even mid-spin.
    /// </summary>
    public void SpinWheel(int forcedPosition = 0, CompletionDelegate completionDelegate = null)
    {
        this.completionDelegate = completionDelegate;
        if (!spinning)
        {
            randomTime = Random.Range(3, 6);

            // select reward
            itemNumber = forcedPosition < 0 ? GetRandomWeightedReward() : forcedPosition;

            // For example, 4 turns, index 2 and 45 degrees per item give 1440 + 90 = 1530 degrees
            // over 3 s.
            float maxAngle = 360 * randomTime + itemNumber * LuckySpinManager.Instance.AnglePerItem;
            StartCoroutine(SpinWheelIE(0.75f * randomTime, maxAngle));
        }

    }

    IEnumerator SpinWheelIE(float time, float maxAngle)
    {
        spinning = true;
        float timer = 0.0f;
        float startAngle = transform.eulerAngles.z;
        // Makes the sweep relative to the current angle, so the wheel ends at the absolute target
        // angle.
        maxAngle = maxAngle - startAngle;

        var animationCurveNumber = Random.Range(0, animationCurves.Count);

        var slowdown = false;
        var slowdownTime = 3.073f;
        var spinLoopTime = 0.532f;
        while (timer < time)
        {
            float angle = maxAngle * animationCurves[animationCurveNumber].Evaluate(timer / time);
            transform.eulerAngles = new Vector3(0.0f, 0.0f, angle + startAngle);
            timer += Time.unscaledDeltaTime;

            // A 3-turn spin lasts 2.25 s, which is under 3.073 s, so the slowdown clip starts on
            // the first frame.
            if (time - timer <= slowdownTime && !slowdown)
            {
                if (MKAudioManager.CanPlayClip(LuckySpinManager.Instance.SpinSlowClip, slowdownTime))
                    MKAudioManager.Play(LuckySpinManager.Instance.SpinSlowClip);
                slowdown = true;
            }

            // The pin stops within half an item of the end, and the loop clip plays only before
            // the slowdown.
            if (maxAngle - angle < LuckySpinManager.Instance.AnglePerItem / 2.0f)
            {
                pinAnimator.SetBool("Spinning", false);
            }
            else if (angle > LuckySpinManager.Instance.AnglePerItem / 2.0f)
            {
                pinAnimator.SetBool("Spinning", true);

                if (!slowdown && MKAudioManager.CanPlayClip(LuckySpinManager.Instance.SpinLoopClip, spinLoopTime))
                {
                    MKAudioManager.Play(LuckySpinManager.Instance.SpinLoopClip);
                }
            }
            yield return 0;
        }
        // The loop exits before the curve is sampled at its end, so the exact final angle is set
        // here.
        transform.eulerAngles = new Vector3(0.0f, 0.0f, maxAngle + startAngle);
        spinning = false;

        if (completionDelegate != null)
        {
            // The delegate fires only if the manager has a reward at that index, and it is cleared
            // either way.
            if (LuckySpinManager.Instance.GetReward(itemNumber) != null)
            {
                completionDelegate(itemNumber);
            }
        }
        completionDelegate = null;
    }
}
