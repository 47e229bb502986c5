/*
 * Base class for a dial gauge in the UI. Create builds graduation marks from 0 to maxSpeed around
 * the center, sweeping from +angle to -angle. Update turns the needle along the same sweep using
 * the value from the subclass's GetSpeed.
 */
using UnityEngine;
using Okay;
using System.Globalization;
using TMPro;

namespace Motocross.UI
{
  public abstract class Meter : MonoBehaviour
  {
    public GameObject graduation;
    public Transform center;
    public float angle = 90;
    public Transform needle;
    public int step = 10;
    public int maxSpeed = 100;
    public TMP_Text digital;

    /// <summary>
    /// With the "N" format this gives grouped whole numbers, so 12345.6 shows as "12,346".
    /// </summary>
    protected NumberFormatInfo nfi = new NumberFormatInfo() { NumberDecimalDigits = 0, NumberGroupSeparator = "," };

    [ContextMenu("Okay Create")]
    public void Create()
    {
      center.transform.DestroyImmediateAllChildren();
      float localAngle = angle;
      // Example: angle 90, step 10 and maxSpeed 100 give -18 degrees per mark, which makes 11
      // marks from 90 to -90.
      float localStep = (-angle * 2) * step / maxSpeed;

      // step must be positive for this loop to end. If maxSpeed is not a multiple of step, the
      // last mark falls short of it: step 30 gives marks at 0, 30, 60 and 90.
      for (int localSpeed = 0; localSpeed <= maxSpeed; localSpeed += step)
      {
        GameObject go = Instantiate(graduation, center);
        go.transform.localPosition = Vector3.zero;
        go.transform.eulerAngles = new Vector3(0, 0, localAngle);
        TMP_Text text = go.GetComponentInChildren<TMP_Text>();
        text.text = localSpeed.ToString();
        // Resets the label's world rotation so that the text stays upright whatever the mark's
        // angle.
        text.transform.eulerAngles = Vector3.zero;

        localAngle += localStep;
      }

      // -angle is where the needle sits at maxSpeed.
      needle.eulerAngles = new Vector3(0, 0, -angle);
    }

    protected abstract float GetSpeed();
    protected virtual void Update()
    {
      // Example: with angle 90 and maxSpeed 100, a speed of 0 gives 90 degrees, 50 gives 0 and 100
      // gives -90. Values above maxSpeed are not clamped.
      needle.eulerAngles = new Vector3(0, 0, angle - GetSpeed() * 2 * angle / maxSpeed);
    }
  }
}
