/*
 * Holds the danmuku scroll speed as a continuous SpeedRatio, which is the only one of the two
 * serialized, and SpeedIndex maps it to and from three presets; construction and Reset both select
 * the middle preset (0.095).
 */
namespace Rain.Data.Conf
{
    public class RainDanmukuConfig
    {
        public const int SPEEDSLOW = 1;
        public const int SPEEDMIDDLE = 2;
        public const int SPEEDFAST = 3;

        public RainDanmukuConfig()
        {
            Reset();
        }

        public void Reset()
        {
            SpeedIndex = SPEEDMIDDLE;
        }

        public void SetProperties(RainDanmukuConfig value)
        {
            if(value != null)
            {
                SpeedIndex = value.SpeedIndex;
            }
        }

        public double SpeedRatio { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public int SpeedIndex
        {
            get
            {
                // Ranges bucket any ratio, so 0.07 reads as slow, 0.1 as middle and 0.12 as fast,
                // and each preset ratio reads back as its own index.
                if (SpeedRatio < 0.085) return SPEEDSLOW;
                else if (SpeedRatio > 0.11) return SPEEDFAST;
                else return SPEEDMIDDLE;
            }
            set
            {
                switch (value)
                {
                    case SPEEDSLOW: SpeedRatio = 0.065; break;
                    case SPEEDFAST: SpeedRatio = 0.115; break;
                    // Any other index, such as 0 or 7, falls back to the middle ratio.
                    default: SpeedRatio = 0.095; break;
                }
            }
        }

    }
}
