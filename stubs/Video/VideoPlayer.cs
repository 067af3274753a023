// Stand-in for Unity's UnityEngine.Video (VideoPlayer). Nothing is decoded or drawn: the player holds
// its values; Play sets isPlaying, Pause and Stop clear it (Stop also rewinds); Prepare raises prepareCompleted at
// once. With no frames to play, loopPointReached is never raised by the player itself.
namespace UnityEngine.Video
{

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler prepareCompleted;
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public bool isPrepared { get; private set; }
        public double time { get; set; }
        public long frame { get; set; }

        public void Prepare()
        {
            isPrepared = true;
            prepareCompleted?.Invoke(this);
        }

        public void Play()
        {
            if (!isPrepared) Prepare();
            isPlaying = true;
            isPaused = false;
        }

        public void Stop()
        {
            isPlaying = isPaused = isPrepared = false;
            time = 0;
            frame = 0;
        }
    }
}
