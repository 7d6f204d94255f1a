using LordaRia.XR;
using UnityEngine;

public class UserPresent : MonoBehaviour
{
  /// <summary>
  /// The last instance to wake replaces any earlier one.
  /// </summary>
  public static UserPresent INSTANCE;

  public bool isMoving = false;

  int _idleCount;
  int _moveCount;
  Vector3 _cameraRotation = Vector3.zero;
  public float _delta = 5f;

  void Awake()
  {
    INSTANCE = this;
  }

  // Update is called once per frame
  void Update()
  {
    var _tempRotation = transform.eulerAngles;
    // Idle means every Euler axis stays within _delta degrees of the stored rotation: with 5 and y
    // 90, the range is 85–95. Angles wrap, so 359 and 1 count as 2 degrees apart.
    if (Mathf.Abs(Mathf.DeltaAngle(_cameraRotation.x, _tempRotation.x)) <= _delta
        && Mathf.Abs(Mathf.DeltaAngle(_cameraRotation.y, _tempRotation.y)) <= _delta
        && Mathf.Abs(Mathf.DeltaAngle(_cameraRotation.z, _tempRotation.z)) <= _delta)
    {
      if (_idleCount >= 25)
      {
        isMoving = false;
        _moveCount = 0;
      }
      else
      {
        _idleCount++;
      }

    }
    else
    {
      // _moveCount is reset while idle, so moving again takes 25 frames outside the range.
      if (_moveCount >= 25)
      {
        // The current rotation becomes the new reference for idle checks.
        _cameraRotation = transform.eulerAngles;
        _idleCount = 0;
        isMoving = true;
      }
      else
      {
        _moveCount++;
      }
    }
  }
}
