/*
 * Holds the recording and streaming settings as plain ints, where choices such as disableAudio or
 * enableCursor are on/off flags held as zero or nonzero; most fields match by name the fields of
 * IScreenCapture.RecordInfo and RecordInfoEx, and MainWindow keeps one shared copy in its static
 * Config.
 */
namespace SCRecorder
{
    /// <summary>
    /// 录制与推流设置
    /// </summary>
    public struct LocalConfig
    {
        public int monitorIndex;
        public int frameRate;
        public int microphoneIndex;
        public int disableMicrophone;
        public int disableAudio;
        public int disableVideo;
        public int disableSystemAudio;
        public int monitorCaptureType;
        public int encodeType;
        public int enableCursor;
        public int bitRate;
        public int width;
        public int height;
        public int acodecGlobalHeader;
        public int vcodecGlobalHeader;
        public int mux;
        public int videoFilter;
        public int gopSize;
        public int maxBFrames;
        public int combineADTS;
        public int muxType;
        public int fileType;
    }
}
