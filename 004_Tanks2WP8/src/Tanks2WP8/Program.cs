using Android.Content;

namespace Tanks2WP8
{
    /// <summary>
    /// The desktop start does Android's part: it launches Activity1 with an intent whose "param"
    /// extra is the first argument, if any (a launch parameter such as "game=&lt;guid&gt;", as a
    /// notification passes it).
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var intent = new Intent();
            if (args.Length > 0)
            {
                intent.PutExtra("param", args[0]);
            }

            new Activity1().Launch(intent);
        }
    }
}
