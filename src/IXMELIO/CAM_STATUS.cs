/*
 * All_OK is 1 and each later status counts up by one, ending with UNKNOWN at 11; RequireCode
 * starts at 0.
 */
namespace IXMELIO
{
  // same values as BrateLio.CAM_STATUS / SickCam.CAM_STATUS, converted by cast
  public enum CAM_STATUS
  {
    All_OK = 1,
    CAM_IS_CONNECTED,
    ALWAYS_GRAB,
    CAM_IS_STOPPED,
    CAM_IS_DISCONNECTED,
    ERROR_CAM_IS_STARTED,
    ERROR_CAM_IS_DISCONNECTED,
    ERROR_IMAGE_NOT_READY,
    ERROR_CSV_PATH,
    ERROR_NULL_PTR_DEV,
    UNKNOWN
  }

  internal enum RequireCode
  {
    REQ_QUIT_RUN,
    REQ_STOP_CAMERA,
    REQ_Nothing
  }
}
