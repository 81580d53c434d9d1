/*
 * Numbers the error sources native code reports as errorID to onException; values count up from 1,
 * so member order matters.
 */
namespace MFCaptureErrors
{
	// share base error IDs between classes
	public enum CaptureErrors
	{
		Initialization = 1,
		RefreshCameraList,
		CreateCamera,
		RefreshAudioList,
		CreateAudioSameAsSystem,
		CreateAudio,
		CreateCaptureDevice,

		DeviceListChanged,
		InitializeAudio,
		RequestAudioFrame,

		InitializeVideo,
		RequestVideoFrame,

		InitializeCapture
	};
}
