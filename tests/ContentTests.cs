using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Tanks2Tests
{
    /// <summary>
    /// The content the build puts in Content/ loads through MonoGame's ContentManager on a real
    /// graphics device (run under Xvfb). The sprite sheets need SpriteSheet, which 004 does not
    /// compile yet; ContentGen writes them in the same way as the textures and the sound table.
    /// </summary>
    [Collection("MonoGame")]
    public class ContentTests
    {
        [Fact]
        public void FontsTexturesAndTheSoundTableLoad()
        {
            using (var game = new Game())
            {
                var graphics = new GraphicsDeviceManager(game);
                ((IGraphicsDeviceManager)graphics).CreateDevice();
                var content = new ContentManager(game.Services, "Content");

                Assert.Equal(1, content.Load<Texture2D>("blank").Width);
                Assert.Equal(40, content.Load<Texture2D>("Textures/Heal-800").Width);
                Assert.Equal('*', content.Load<SpriteFont>(@"Fonts\Impact-38").DefaultCharacter);
                SerializationTypes.SoundEffect[] sounds = content.Load<SerializationTypes.SoundEffect[]>("Sounds\\Sounds");
                Assert.Contains(sounds, effect => effect.Name == "" && !effect.IsDialog);
                Assert.NotNull(content.Load<SoundEffect>("Sounds\\" + sounds[0].Sounds[0].SoundPath));
            }
        }
    }
}
