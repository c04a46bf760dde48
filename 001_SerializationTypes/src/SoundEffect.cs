/*
 * Describes a named effect, flagged as dialog or not, holding an array of SoundDefinition entries.
 */
namespace SerializationTypes
{
    public class SoundEffect
    {
        public SoundEffect()
        {
        }

        public string Name { get; set; }

        public bool IsDialog { get; set; }

        /// <summary>
        /// Stays null until assigned; no empty default array is created.
        /// </summary>
        public SoundDefinition[] Sounds { get; set; }
    }
}
