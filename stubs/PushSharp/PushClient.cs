// Stands in for PushSharp.Client, the GCM push client for Mono for Android: PushClient and the bases of
// the app's push receiver and service. Only the members the app calls. Registration hands the app's
// push service a token made here; GCM's part is the game server stand-in's (TANKS2_SERVER): once
// registered, the messages it keeps for the token are fetched every few seconds and handed to the
// push service's OnMessage on the game's loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using Tanks2WP8.Networking;

namespace PushSharp.Client
{
    public static class PushClient
    {
        /// <summary>
        /// One token for this device for the run.
        /// </summary>
        private static readonly string Token = Guid.NewGuid().ToString("N");

        public static void CheckDevice(Context context)
        {
        }

        public static void CheckManifest(Context context)
        {
        }

        public static void Register(Context context, params string[] senderIds)
        {
            CreateService(context).Registered(context, Token);
            var game = ((AndroidGameActivity)context).Game;
            if (!game.Components.OfType<MessagePoll>().Any())
            {
                game.Components.Add(new MessagePoll(game, context));
            }
        }

        public static void UnRegister(Context context)
        {
            CreateService(context).Unregistered(context, Token);
            var components = ((AndroidGameActivity)context).Game.Components;
            components.Remove(components.OfType<MessagePoll>().FirstOrDefault());
        }

        /// <summary>
        /// Android starts the push service the app declares with [Service].
        /// </summary>
        private static PushHandlerServiceBase CreateService(Context context)
        {
            var serviceType = context.GetType().Assembly.GetTypes().First(t =>
                t.IsSubclassOf(typeof(PushHandlerServiceBase)) && t.IsDefined(typeof(ServiceAttribute), false));
            return (PushHandlerServiceBase)Activator.CreateInstance(serviceType);
        }

        /// <summary>
        /// Fetches off the game thread and delivers from the game's Update, between the screens'
        /// updates, so a screen change made by the push service does not race the game loop.
        /// </summary>
        private class MessagePoll : GameComponent
        {
            private static readonly TimeSpan Interval = TimeSpan.FromSeconds(2);
            private static readonly HttpClient Http = new HttpClient();
            private readonly Context _context;
            private Task<string> _fetch;
            private TimeSpan _nextFetch;

            public MessagePoll(Game game, Context context) : base(game)
            {
                _context = context;
            }

            public override void Update(GameTime gameTime)
            {
                if (_fetch != null && _fetch.IsCompleted)
                {
                    if (_fetch.Status == TaskStatus.RanToCompletion)
                    {
                        foreach (var message in JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(_fetch.Result))
                        {
                            var intent = new Intent();
                            foreach (var extra in message)
                            {
                                intent.PutExtra(extra.Key, extra.Value);
                            }

                            CreateService(_context).Message(_context, intent);
                        }
                    }

                    _fetch = null;
                }

                if (_fetch == null && gameTime.TotalGameTime >= _nextFetch && NetworkOperations.ServerAddress != null)
                {
                    _nextFetch = gameTime.TotalGameTime + Interval;
                    _fetch = Http.GetStringAsync(NetworkOperations.ServerAddress + "push/" + Token);
                }
            }
        }
    }

    public abstract class PushHandlerBroadcastReceiverBase<TService> where TService : PushHandlerServiceBase
    {
    }

    public abstract class PushHandlerServiceBase
    {
        protected PushHandlerServiceBase(params string[] senderIds)
        {
        }

        protected abstract void OnRegistered(Context context, string registrationId);

        protected abstract void OnUnRegistered(Context context, string registrationId);

        protected abstract void OnMessage(Context context, Intent intent);

        protected virtual bool OnRecoverableError(Context context, string errorId)
        {
            return true;
        }

        protected abstract void OnError(Context context, string errorId);

        internal void Registered(Context context, string registrationId)
        {
            OnRegistered(context, registrationId);
        }

        internal void Unregistered(Context context, string registrationId)
        {
            OnUnRegistered(context, registrationId);
        }

        internal void Message(Context context, Intent intent)
        {
            OnMessage(context, intent);
        }
    }
}
