/*
 * Rotates this object from the device gyroscope plus a horizontal swipe offset. When XR is enabled
 * it resets to the identity rotation instead. Update reads the drag first, then builds the
 * rotation from the accumulated yaw and the gyro attitude. The yaw is static, so all instances
 * share it.
 */
using UnityEngine;
using UnityEngine.XR;

/// <summary>
/// ジャイロセンサー制御クラス
/// </summary>
public class GyroController : MonoBehaviour 
{
    //---------------------------------------
    // constant
    //---------------------------------------
    private const float DRAG_RATE = 0.15f;  // ドラッグの感度

    //---------------------------------------
    // private - variable
    //---------------------------------------
    private static float _dragYawDegrees = 220f;    // ドラッグの回転量

    //-------------------------------------------------------------------------
    // MonoBehaviour methods
    //-------------------------------------------------------------------------

    void Start() 
    {
        // The gyro must be enabled here for Input.gyro.attitude to report live values in Update.
        Input.gyro.enabled = true;
    }
    
    void Update()
    {
        if (XRSettings.enabled)
        {
            transform.localRotation = Quaternion.identity;
        }
        else
        {
            CheckDrag();
            // The fixed 90° X and 180° Z turns map the gyro attitude into Unity's frame, and the
            // drag yaw is then applied about Y. With the starting value of 220, the view begins
            // turned −220° about Y.
            transform.localRotation = Quaternion.Euler(0, -_dragYawDegrees, 0) *
                                      Quaternion.Euler(90, 0, 0) *
                                      Input.gyro.attitude *
                                      Quaternion.Euler(0, 0, 180);
        }
    }

    //-------------------------------------------------------------------------
    // private methods
    //-------------------------------------------------------------------------

    /// <summary>
    /// スマホでのドラッグチェック処理
    /// </summary>
    private void CheckDrag()
    {
        // タッチしていない or 複数タッチは除外
        if (Input.touchCount != 1) return;
        Touch touch = Input.GetTouch(0);

        // スワイプ(ドラッグ)チェック
        if (touch.phase != TouchPhase.Moved) return;

        // 画面の y が 0.25 〜 0.75 の時はドラッグのみ。
        // それ以外のところではドラッグしても回らないように。
        var normalized_y = touch.position.y / Screen.height;
        // Example: on a 2000-pixel-high screen only touches between y 500 and 1500 count, and a
        // 100-pixel swipe to the right adds 15 degrees of yaw.
        if (0.25 < normalized_y && normalized_y < 0.75)
        {
            // 回転量を足す
            _dragYawDegrees += touch.deltaPosition.x * DRAG_RATE;
        }
    }
}
