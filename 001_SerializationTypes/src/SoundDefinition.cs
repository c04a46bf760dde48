/*
 * Plain data object pairing a sound path with a probability value.
 */
namespace SerializationTypes
{
    public class SoundDefinition
    {
        public SoundDefinition()
        {
        }

        public string SoundPath { get; set; }

        public double Probability { get; set; }
    }
}
