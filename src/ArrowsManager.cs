/*
 * Turns held arrow buttons into a rotation speed on each physics step. ArrowPressed and
 * ArrowReleased set a direction. FixedUpdate moves an evaluator within -1..1 toward that direction
 * by acceleration per step, or back toward 0 once released. It maps the evaluator through
 * accelerationCurve and scales the result by maxRotationSpeed and the saved sensitivity.
 * GetSwipeValue hands that speed out once and zeroes it until the next step.
 */
using UnityEngine;

public class ArrowsManager : MonoBehaviour
{
    [SerializeField]
    private float speedMod = 35f;
    [SerializeField]
    private float maxRotationSpeed = 2f;
    [SerializeField]
    private AnimationCurve accelerationCurve;

    [SerializeField, Range(0, 1)]
    private float acceleration = 0.2f;

    private float curveValue;
    private int currentDirection = 0;

    private float currentSpeed = 0f;
    private float curveEvaluator = 0f;

    void Awake()
    {
        SpinAce.SpinAceManager.Arrows = this;
    }

    public void Reset()
    {
        this.currentDirection = 0;
    }

    void FixedUpdate()
    {
        if (currentDirection == 0)
        {
            // Release eases back to zero and snaps once within one step of it: with acceleration
            // 0.2, an evaluator of -0.3 goes to -0.1, then 0.
            if (curveEvaluator < 0) { if (curveEvaluator > -this.acceleration) { curveEvaluator = 0; } else { curveEvaluator += this.acceleration; } }
            else if (curveEvaluator > 0)
            {
                if (curveEvaluator < this.acceleration)
                { curveEvaluator = 0; }
                else { curveEvaluator -= this.acceleration; }
            }
        }
        else
        { curveEvaluator += this.acceleration * currentDirection; }

        curveEvaluator = Mathf.Clamp(curveEvaluator, -1, 1);
        // The curve value is truncated to two decimals, so 0.567 becomes 0.56 and -0.567 becomes
        // -0.56.
        curveValue = (float)(System.Math.Truncate(accelerationCurve.Evaluate(curveEvaluator) * 100d) / 100d);

        currentSpeed = maxRotationSpeed * curveValue * SpinAce.SpinAceManager.PlayerSave.sensitivity;
    }

    public void ArrowPressed(int dir)
    {
        this.currentDirection = dir;
    }

    public void ArrowReleased()
    {
        this.currentDirection = 0;
    }

    public float GetSwipeValue()
    {
        float returnSpeed = currentSpeed;

        if (SpinAce.SpinAceManager.GameMode == SpinAce.GameMode.Grounded)
        {
            // Grounded mode reverses the sign of the returned speed.
            returnSpeed = -returnSpeed;
        }

        currentSpeed = 0f;

        return returnSpeed;
    }
}
