/*
 * Wraps the game client's JSON web-service calls: account provisioning, game creation, listing,
 * fetching and matching, posting moves, messages, stats, earnables and notification tokens. It
 * also has a plain download of a news text. Each API method builds a fresh POST with
 * CreatePostRequest, adds the shared device, platform and rule-set fields with
 * SetStandardRequestFields, and writes the body with WriteRequest. It then parses the reply with
 * ReadResponse and switches on the numeric response code. Server-error codes and web failures
 * other than HTTP 503 are remembered and retried up to RetryCount times; success returns at once
 * and every other outcome throws immediately. The only shared mutable state is the static
 * ServerAddress, read each time a URI is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using MelneLor.GameStateManagement;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NetworkTypes;
using GameStatus = NetworkTypes.GameStatus;
using Tanks2Engine.Actions;
using Tanks2Engine.Game;
using Tanks2Engine.Maps;
using Tanks2Engine.NetworkHelpers;
using Tanks2Engine.Utilities;
using Tanks2WP8.GameUI;
using Tanks2WP8.Platform;
using Tanks2WP8.Stats;
using Tanks2Engine.Config;

namespace Tanks2WP8.Networking
{
    /// <summary>
    /// Holds no instance state. Every public method that talks to the network asserts it is off the
    /// UI thread, so callers are expected to await these from background work.
    /// </summary>
    public static class NetworkOperations
    {
        /// <summary>
        /// Counts attempts, not extra retries. With 3, a request that keeps getting ServerError is
        /// sent three times before the remembered exception is thrown.
        /// </summary>
        private const int RetryCount = 3;

        /// <summary>
        /// Points the api and the news at another server (e.g. "http://127.0.0.1:5080/", with the
        /// closing slash); null keeps the addresses below. Read from the environment variable TANKS2_SERVER.
        /// </summary>
        public static string ServerAddress { get; set; } = Environment.GetEnvironmentVariable("TANKS2_SERVER");
        
        /// <summary>
        /// Downloads the news text in a single attempt, with no retry loop. Any failure is reported
        /// as an empty string rather than an exception, so callers should read an empty result as
        /// no news available. That covers building the URI, connecting, a bad HTTP status and
        /// reading.
        /// </summary>
        public static async Task<string> FetchNews()
        {
            // Debug check comparing the current managed thread with the UI thread id recorded by
            // ScreenManager. ScreenManager.Instance is dereferenced here without a null check,
            // unlike in UpdateStats.
            Logger.Instance.Assert(Environment.CurrentManagedThreadId != ScreenManager.Instance.UiThreadId, "Network operation on the UI thread!");

            try
            {
                // No Method is set, so this goes out as the default GET, unlike the POSTs built by
                // CreatePostRequest.
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri((ServerAddress ?? "https://content.example/") + "public/news.txt"));
                // The await frees the thread while waiting for headers. Both the response and its
                // reader are disposed when the using blocks exit, including when ReadToEnd throws.
                using (WebResponse response = await webRequest.GetResponseAsync())
                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    // ReadToEnd reads the remaining body synchronously, which is why this must not
                    // run on the UI thread.
                    return sr.ReadToEnd();
                }
            }
            catch
            {
                // The bare catch also hides a malformed ServerAddress, because the Uri constructor
                // runs inside the try.
                return String.Empty;
            }
        }

        /// <summary>
        /// Sends an email address and display name and, on an OK reply, returns the user id and
        /// display name the server answers with. Account problems map to dedicated exceptions that
        /// end the call at once. Only ServerError replies and non-503 web failures are retried.
        /// </summary>
        public static async Task<ProvisionData> Provision(string emailAddress, string displayName, Guid deviceId)
        {
            Logger.Instance.Assert(Environment.CurrentManagedThreadId != ScreenManager.Instance.UiThreadId, "Network operation on the UI thread!");

            // Placeholder needed before the loop. Each attempt that neither returns nor throws
            // overwrites it, so with RetryCount above zero this InvalidOperationException is never
            // the one finally thrown.
            Exception lastException = new InvalidOperationException();
            // Example: attempt 1 times out and attempt 2 replies ServerError, then attempt 3 times
            // out again, so the caller gets the third WebException. Had attempt 2 replied
            // EmailNotVerified, the call would have ended there with
            // EmailVerificationRequiredException.
            for (int i = 0; i < RetryCount; ++i)
            {
                try
                {
                    // A new request object is built on every attempt, since an HttpWebRequest
                    // cannot be sent twice.
                    HttpWebRequest webRequest = CreatePostRequest("users/provision");
                    // The body must be fully written and the request stream closed before
                    // GetResponseAsync is called. That is why writing happens inside this using
                    // block and the response is read only after it.
                    using (Stream postStream = await webRequest.GetRequestStreamAsync())
                    {
                        ProvisionRequest request = new ProvisionRequest()
                        {
                            DisplayName = displayName,
                            EmailAddress = emailAddress,
                        };

                        // Fills the device id, platform and rule-set version shared by all
                        // requests. It must run before WriteRequest, or those fields are
                        // serialized unset.
                        SetStandardRequestFields(request);

                        WriteRequest(postStream, request);
                    }

                    using (WebResponse response = await webRequest.GetResponseAsync())
                    {
                        ProvisionResponse provisionResponse = ReadResponse<ProvisionResponse>(response);

                        // ResponseCode arrives as a plain int, so each case casts the enum for
                        // comparison and the error branches cast the int back to the enum.
                        switch (provisionResponse.ResponseCode)
                        {
                            case (int)ResponseCode.OK:
                                // Only the user id and display name from the reply are kept; the
                                // rest of the response object is discarded.
                                return new ProvisionData()
                                {
                                    UserId = provisionResponse.UserId,
                                    DisplayName = provisionResponse.DisplayName,
                                };

                            // This throw is caught by the general handler below, which recognises
                            // the type, skips logging and rethrows it. The loop therefore ends
                            // without another attempt.
                            case (int)ResponseCode.EmailNotVerified:
                                throw new EmailVerificationRequiredException();

                            case (int)ResponseCode.UserDoesNotExist:
                                throw new UserDoesNotExistException();

                            case (int)ResponseCode.InvalidDisplayName:
                                throw new InvalidDisplayNameException();

                            // break only leaves the switch. Control reaches the end of the loop
                            // body and the next attempt begins; if all three attempts reply
                            // ServerError, this exception is what the caller finally sees.
                            case (int)ResponseCode.ServerError:
                                lastException = new Tanks2NetworkException((ResponseCode)provisionResponse.ResponseCode);
                                break;

                            // Any code not named above, including values this client has no enum
                            // member for, ends the call immediately with the raw code wrapped.
                            default:
                                throw new Tanks2NetworkException((ResponseCode)provisionResponse.ResponseCode);
                        }
                    }
                }
                catch (WebException ex)
                {   
                    // A WebException carries a response only when the server actually answered.
                    // Connection and timeout failures leave it null and fall through to be
                    // retried.
                    HttpWebResponse response = ex.Response as HttpWebResponse;
                    if (response != null && response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        // HTTP 503 is rethrown at once instead of being retried, so the caller
                        // sees the original WebException.
                        throw;
                    }

                    // Overwritten on each failed attempt, so the final throw reports the most
                    // recent failure rather than the first.
                    lastException = ex;
                }
                catch (Exception ex)
                {
                    // These four types are the outcomes the method raises on purpose and they pass
                    // through unlogged. Anything else, such as a JSON parse failure, is logged as
                    // unexpected. In both cases the exception is rethrown and no further attempt
                    // is made.
                    if (!(ex is EmailVerificationRequiredException) &&
                        !(ex is UserDoesNotExistException) &&
                        !(ex is InvalidDisplayNameException) &&
                        !(ex is Tanks2NetworkException))
                    {
                        Logger.Instance.LogUnexpectedException("Exception provisioning user", ex);
                    }

                    throw;
                }
            }

            // Reached only when every attempt ended in a retryable failure.
            throw lastException;
        }

        /// <summary>
        /// Creates a game against an optional opponent on the named map and returns the server's
        /// summary of the new game. The starting state is sent through SerializeGameState.
        /// </summary>
        public static async Task<GameSummary> CreateGame(Guid userId, Contact opponent, string mapCanonicalName, GameData initialGame)
        {
            Logger.Instance.Assert(Environment.CurrentManagedThreadId != ScreenManager.Instance.UiThreadId, "Network operation on the UI thread!");

            Exception lastException = new InvalidOperationException();
            for (int i = 0; i < RetryCount; ++i)
            {
                try
                {
                    // Same attempt structure as Provision: fresh request, common fields, JSON
                    // body, then the reply code decides whether to return, retry or throw.
                    HttpWebRequest webRequest = CreatePostRequest("games/creategame");
                    using (Stream postStream = await webRequest.GetRequestStreamAsync())
                    {
                        // Serialization runs inside the loop, so initialGame is converted again on
                        // every attempt.
                        string serializedState = SerializeGameState(initialGame);

                        // With no opponent, the request carries a null email and an empty Guid
                        // public id; otherwise both come from the contact.
                        NewGameRequest request = new NewGameRequest()
                        {
                            CreatorUserId = userId,
                            MapName = mapCanonicalName,
                            OtherEmail = (opponent == null ? null : opponent.Email),
                            OtherPublicId = (opponent == null ? Guid.Empty : opponent.PublicId),
                            GameState = serializedState,
                        };

                        SetStandardRequestFields(request);

                        WriteRequest(postStream, request);
                    }

                    using (WebResponse response = await webRequest.GetResponseAsync())
                    {
                        NewGameResponse gameResponse = ReadResponse<NewGameResponse>(response);

                        switch (gameResponse.ResponseCode)
                        {
                            case (int)ResponseCode.OK:
                                // The summary is returned as deserialized, with no map-name
                                // conversion, unlike the games returned by FetchGames and
                                // FetchGame.
                                return gameResponse.Summary;

                            // TooOld is recorded as UpdateRequiredException and the loop carries
                            // on. That exception reaches the caller only if every attempt gets the
                            // same reply or the last retryable failure is this one.
                            case (int)ResponseCode.TooOld:
                                lastException = new UpdateRequiredException();
                                break;

                            case (int)ResponseCode.ServerError:
                                lastException = new Tanks2NetworkException((ResponseCode)gameResponse.ResponseCode);
                                break;

                            default:
                                throw new Tanks2NetworkException((ResponseCode)gameResponse.ResponseCode);
                        }
                    }
                }
                catch (WebException ex)
                {
                    HttpWebResponse response = ex.Response as HttpWebResponse;
                    // A 503 from the game service ends the call with the WebException itself;
                    // other web errors are retried.
                    if (response != null && response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        throw;
                    }

                    lastException = ex;
                }
                catch (Exception ex)
                {
                    // Tanks2NetworkException thrown from the default branch lands here, is
                    // recognised and leaves unlogged. Only failures outside these types are logged
                    // before being rethrown.
                    if (!(ex is UpdateRequiredException) &&
                        !(ex is UserDoesNotExistException) &&
                        !(ex is InvalidDisplayNameException) &&
                        !(ex is Tanks2NetworkException))
                    {
                        Logger.Instance.LogUnexpectedException("Exception creating game", ex);
                    }

                    throw;
                }
            }

            throw lastException;
        }

        /// <summary>
        /// Fetches the user's game list and brings each entry's map name up to the current naming
        /// before returning it.
        /// </summary>
        public static async Task<List<GameSummary>> FetchGames(Guid userId)
        {
            Logger.Instance.Assert(Environment.CurrentManagedThreadId != ScreenManager.Instance.UiThreadId, "Network operation on the UI thread!");

            Exception lastException = new InvalidOperationException();
            for (int i = 0; i < RetryCount; ++i)
            {
                try
                {
                    // The body carries only the user id plus the common fields.
                    HttpWebRequest webRequest = CreatePostRequest("users/fetchgamelist");
                    using (Stream postStream = await webRequest.GetRequestStreamAsync())
                    {
                        FetchGameListRequest request = new FetchGameListRequest()
                        {
                            UserId = userId
                        };

                        SetStandardRequestFields(request);

                        WriteRequest(postStream, request);
                    }

                    using (WebResponse response = await webRequest.GetResponseAsync())
                    {
                        FetchGameListResponse responseContent = ReadResponse<FetchGameListResponse>(response);

                        switch (responseContent.ResponseCode)
                        {
                            case (int)ResponseCode.OK:
                                // Entries are changed in place, so the list returned is the
                                // deserialized one with converted map names. An empty list is
                                // returned unchanged.
                                foreach (var game in responseContent.Games)
                                {
                                    // Games downloaded from the server need to be properly bootstrapped for the current rule set
                                    if (game.RuleSetVerion < 2)
                                    {
                                        // Example: an entry with RuleSetVerion 1 has its map name
                                        // passed through ConvertToCanonicalName with version 1. An
                                        // entry at version 2 or above keeps the name the server
                                        // sent.
                                        game.MapName = MapManager.Instance.ConvertToCanonicalName(game.MapName, game.RuleSetVerion);
                                    }
                                }
                                return responseContent.Games;

                            case (int)ResponseCode.ServerError:
                                lastException = new Tanks2NetworkException((ResponseCode)responseContent.ResponseCode);
                                break;

                            default:
                                // No dedicated exceptions exist for this call; any non-OK,
                                // non-ServerError code ends it with the code wrapped.
                                throw new Tanks2NetworkException((ResponseCode)responseContent.ResponseCode);
                        }
                    }
                }
                catch (WebException ex)
                {
                    HttpWebResponse response = ex.Response as HttpWebResponse;
                    if (response != null && response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        throw;
                    }

                    lastException = ex;
                }
                catch (Exception ex)
                {
                    if (!(ex is UserDoesNotExistException) &&
                        !(ex is InvalidDisplayNameException) &&
                        !(ex is Tanks2NetworkException))
                    {
                        Logger.Instance.LogUnexpectedException("Exception fetching games", ex);
                    }

                    throw;
                }
            }

            throw lastException;
        }

        /// <summary>
        /// Downloads one game and rebuilds it into a RoundState. It holds the state before and
        /// after the most recent move, that move's actions, the chat messages and the opponent's
        /// record.
        /// </summary>
        public static async Task<RoundState> FetchGame(Guid userId, Guid gameId)
        {
            Logger.Instance.Assert(Environment.CurrentManagedThreadId != ScreenManager.Instance.UiThreadId, "Network operation on the UI thread!");

            Exception lastException = new InvalidOperationException();
            for (int i = 0; i < RetryCount; ++i)
            {
                try
                {
                    // Identifies the game by both game id and user id; the server's summary then
                    // supplies the player index used for this user.
                    HttpWebRequest webRequest = CreatePostRequest("games/fetchgame");
                    using (Stream postStream = await webRequest.GetRequestStreamAsync())
                    {
                        FetchGameRequest request = new FetchGameRequest()
                        {
                            GameId = gameId,
                            UserId = userId,
                        };

                        SetStandardRequestFields(request);

                        WriteRequest(postStream, request);
                    }

                    using (WebResponse response = await webRequest.GetResponseAsync())
                    {
                        FetchGameResponse gameResponse = ReadResponse<FetchGameResponse>(response);

                        switch (gameResponse.ResponseCode)
                        {
                            case (int)ResponseCode.OK:
                                // The map name is converted first because both CovertToGameData
                                // calls below read Summary.MapName. Reversing the order would
                                // rebuild older games with their unconverted map name.
                                if (gameResponse.Summary.RuleSetVerion < 2)
                                {
                                    gameResponse.Summary.MapName = MapManager.Instance.ConvertToCanonicalName(
                                        gameResponse.Summary.MapName, gameResponse.Summary.RuleSetVerion);
                                }

                                // PreviousState combines the previous state with the previous
                                // actions at MoveNumber - 1 and is forced to Ongoing, while
                                // CurrentState uses MoveNumber and the summary's own status.
                                // Example: a summary at move 7 yields a previous state at move 6
                                // marked Ongoing and a current state at move 7 with the reported
                                // status. Messages are sorted by Timestamp, oldest first.
                                return new RoundState()
                                {
                                    GameId = gameId,
                                    OpponentName = gameResponse.Summary.OpponentName,
                                    OpponentPublicId = gameResponse.Summary.OpponentPublicId,
                                    PlayerIndex = gameResponse.Summary.PlayerIndex,
                                    PreviousState = NetworkTypeConversion.CovertToGameData(gameResponse.PreviousState, gameResponse.PreviousActions, gameResponse.Summary.MapName, gameResponse.Summary.MoveNumber - 1, (int)GameStatus.Ongoing),
                                    PreviousActions = NetworkTypeConversion.ConvertToActions(gameResponse.PreviousActions),
                                    CurrentState = NetworkTypeConversion.CovertToGameData(gameResponse.CurrentState, null, gameResponse.Summary.MapName, gameResponse.Summary.MoveNumber, gameResponse.Summary.Status),
                                    RuleSetVerion = gameResponse.Summary.RuleSetVerion,
                                    LastPlayed = gameResponse.Summary.LastPlayed,
                                    Messages = (from m in gameResponse.Messages orderby m.Timestamp select m).ToList(),
                                    OpponentWins = gameResponse.Summary.OpponentWins,
                                    OpponentLosses = gameResponse.Summary.OpponentLosses,
                                    OpponentSecondsPlayed = gameResponse.Summary.OpponentSecondsPlayed,
                                };

                            case (int)ResponseCode.ServerError:
                                lastException = new Tanks2NetworkException((ResponseCode)gameResponse.ResponseCode);
                                break;

                            default:
                                // As in the other calls, an unrecognised code is not retried.
                                throw new Tanks2NetworkException((ResponseCode)gameResponse.ResponseCode);
                        }
                    }
                }
                catch (WebException ex)
                {
                    HttpWebResponse response = ex.Response as HttpWebResponse;
                    if (response != null && response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        throw;
                    }

                    lastException = ex;
                }
                catch (Exception ex)
                {
                    if (!(ex is UserDoesNotExistException) &&
                        !(ex is InvalidDisplayNameException) &&
                        !(ex is Tanks2NetworkException))
                    {
                        Logger.Instance.LogUnexpectedException("Exception fetching game", ex);
                    }

                    throw;
                }
            }

            throw lastException;
        }

        /// <summary>
        /// Asks the server to pair the user with an opponent. An OK reply with Matched false
        /// returns null, so callers must treat null as no match yet rather than as a failure. A
        /// match is built into a RoundState like FetchGame's, without the messages or the
        /// opponent's public id.
        /// </summary>
        public static async Task<RoundState> MatchMe(Guid userId)
        {
            Logger.Instance.Assert(Environment.CurrentManagedThreadId != ScreenManager.Instance.UiThreadId, "Network operation on the UI thread!");

            Exception lastException = new InvalidOperationException();
            for (int i = 0; i < RetryCount; ++i)
            {
                try
                {
                    // Only the user id is sent; the rule-set version from the common fields goes
                    // with it.
                    HttpWebRequest webRequest = CreatePostRequest("games/matchme");
                    using (Stream postStream = await webRequest.GetRequestStreamAsync())
                    {
                        MatchMeRequest request = new MatchMeRequest()
                        {
                            UserId = userId
                        };

                        SetStandardRequestFields(request);

                        WriteRequest(postStream, request);
                    }

                    using (WebResponse response = await webRequest.GetResponseAsync())
                    {
                        MatchMeResponse matchMeResponse = ReadResponse<MatchMeResponse>(response);

                        switch (matchMeResponse.ResponseCode)
                        {
                            case (int)ResponseCode.OK:
                                // Summary and the state fields are read only when Matched is true;
                                // an unmatched reply is not expected to carry them.
                                if (matchMeResponse.Matched)
                                {
                                    return new RoundState()
                                    {
                                        GameId = matchMeResponse.Summary.GameId,
                                        OpponentName = matchMeResponse.Summary.OpponentName,
                                        PlayerIndex = matchMeResponse.Summary.PlayerIndex,
                                        PreviousState = NetworkTypeConversion.CovertToGameData(matchMeResponse.PreviousState, matchMeResponse.PreviousActions, matchMeResponse.Summary.MapName, matchMeResponse.Summary.MoveNumber - 1, (int)GameStatus.Ongoing),
                                        PreviousActions = NetworkTypeConversion.ConvertToActions(matchMeResponse.PreviousActions),
                                        CurrentState = NetworkTypeConversion.CovertToGameData(matchMeResponse.CurrentState, null, matchMeResponse.Summary.MapName, matchMeResponse.Summary.MoveNumber, matchMeResponse.Summary.Status),
                                        RuleSetVerion = matchMeResponse.Summary.RuleSetVerion,
                                        LastPlayed = matchMeResponse.Summary.LastPlayed,
                                        OpponentWins = matchMeResponse.Summary.OpponentWins,
                                        OpponentLosses = matchMeResponse.Summary.OpponentLosses,
                                        OpponentSecondsPlayed = matchMeResponse.Summary.OpponentSecondsPlayed
                                    };
                                }
                                else
                                {
                                    return null;
                                }

                            // As in CreateGame, TooOld is remembered as UpdateRequiredException
                            // and retried rather than thrown at once.
                            case (int)ResponseCode.TooOld:
                                lastException = new UpdateRequiredException();
                                break;

                            case (int)ResponseCode.ServerError:
                                lastException = new Tanks2NetworkException((ResponseCode)matchMeResponse.ResponseCode);
                                break;

                            default:
                                throw new Tanks2NetworkException((ResponseCode)matchMeResponse.ResponseCode);
                        }
                    }
                }
                catch (WebException ex)
                {
                    HttpWebResponse response = ex.Response as HttpWebResponse;
                    // Same 503 rule: refused service ends matchmaking immediately with the web
                    // exception.
                    if (response != null && response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        throw;
                    }

                    lastException = ex;
                }
                catch (Exception ex)
                {
                    // Includes UpdateRequiredException in the recognised set, as CreateGame does,
                    // so such an exception passing through here would not be logged.
                    if (!(ex is UpdateRequiredException) &&
                        !(ex is UserDoesNotExistException) &&
                        !(ex is InvalidDisplayNameException) &&
                        !(ex is Tanks2NetworkException))
                    {
                        Logger.Instance.LogUnexpectedException("Exception in match making", ex);
                    }

                    throw;
                }
            }

            throw lastException;
        }

        /// <summary>
        /// Posts the actions of one move together with the resulting game state, status and both
        /// players' city points. Nothing is returned; success means no exception was thrown.
        /// </summary>
        public static async Task PlayMove(Guid userId, Guid gameId, List<GameAction> actions, GameData finalState)
        {
            // Don't include any join game action when posting the move
            actions = actions.Where(a => !(a is JoinGameAction)).ToList();

            Logger.Instance.Assert(Environment.CurrentManagedThreadId != ScreenManager.Instance.UiThreadId, "Network operation on the UI thread!");

            // The filtered copy is made once before the loop, so every attempt sends the same
            // action list and the caller's list is left untouched.
            Exception lastException = new InvalidOperationException();
            for (int i = 0; i < RetryCount; ++i)
            {
                try
                {
                    // The move, its actions and the resulting state all travel in one request, so
                    // a retry resends the whole move.
                    HttpWebRequest webRequest = CreatePostRequest("games/playmove");
                    using (Stream postStream = await webRequest.GetRequestStreamAsync())
                    {
                        // MoveNumber is one less than finalState.MoveNumber, the same offset
                        // FetchGame uses to rebuild the state before the last move. Example: a
                        // final state at move 6 posts move 5. finalState.PlayerStats must have
                        // entries at indexes 0 and 1, read for the two players' city points.
                        PlayMoveRequest request = new PlayMoveRequest()
                        {
                            GameId = gameId,
                            PlayerId = userId,
                            MoveNumber = finalState.MoveNumber - 1,
                            Actions = NetworkTypeConversion.SerializeActions(actions),
                            FinalState = SerializeGameState(finalState),
                            FinalStatus = (int)finalState.Status,
                            Player1CityPoints = finalState.PlayerStats[0].CityPoints,
                            Player2CityPoints = finalState.PlayerStats[1].CityPoints,
                        };

                        SetStandardRequestFields(request);

                        WriteRequest(postStream, request);
                    }

                    using (WebResponse response = await webRequest.GetResponseAsync())
                    {
                        PlayMoveResponse responseContent = ReadResponse<PlayMoveResponse>(response);

                        switch (responseContent.ResponseCode)
                        {
                            case (int)ResponseCode.OK:
                                // An OK reply ends the call; the reply carries nothing else this
                                // method reads.
                                return;

                            // A ServerError reply leads to the whole move being posted again on
                            // the next attempt.
                            case (int)ResponseCode.ServerError:
                                lastException = new Tanks2NetworkException((ResponseCode)responseContent.ResponseCode);
                                break;

                            default:
                                throw new Tanks2NetworkException((ResponseCode)responseContent.ResponseCode);
                        }
                    }
                }
                catch (WebException ex)
                {
                    HttpWebResponse response = ex.Response as HttpWebResponse;
                    if (response != null && response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        throw;
                    }

                    lastException = ex;
                }
                catch (Exception ex)
                {
                    if (!(ex is UserDoesNotExistException) &&
                        !(ex is InvalidDisplayNameException) &&
                        !(ex is Tanks2NetworkException))
                    {
                        Logger.Instance.LogUnexpectedException("Exception fetching game", ex);
                    }

                    throw;
                }
            }

            throw lastException;
        }

        /// <summary>
        /// Registers a notification token for the user. An OK reply ends the call with no result,
        /// and the usual retry rules apply.
        /// </summary>
        public static async Task RegisterNotificationChannel(Guid userId, Guid deviceId, string token)
        {
            Logger.Instance.Assert(Environment.CurrentManagedThreadId != ScreenManager.Instance.UiThreadId, "Network operation on the UI thread!");

            Exception lastException = new InvalidOperationException();
            for (int i = 0; i < RetryCount; ++i)
            {
                try
                {
                    // The body holds the user id and token; the device id sent is the one
                    // SetStandardRequestFields reads from platform settings.
                    HttpWebRequest webRequest = CreatePostRequest("users/registernotificationchannel");
                    using (Stream postStream = await webRequest.GetRequestStreamAsync())
                    {
                        RegisterNotificationChannelRequest request = new RegisterNotificationChannelRequest()
                        {
                            UserId = userId,
                            NotificationToken = token,
                        };

                        SetStandardRequestFields(request);

                        WriteRequest(postStream, request);
                    }

                    using (WebResponse response = await webRequest.GetResponseAsync())
                    {
                        RegisterNotificationChannelResponse responseContent = ReadResponse<RegisterNotificationChannelResponse>(response);

                        switch (responseContent.ResponseCode)
                        {
                            case (int)ResponseCode.OK:
                                return;

                            case (int)ResponseCode.ServerError:
                                lastException = new Tanks2NetworkException((ResponseCode)responseContent.ResponseCode);
                                break;

                            default:
                                throw new Tanks2NetworkException((ResponseCode)responseContent.ResponseCode);
                        }
                    }
                }
                catch (WebException ex)
                {
                    HttpWebResponse response = ex.Response as HttpWebResponse;
                    if (response != null && response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        throw;
                    }

                    lastException = ex;
                }
                catch (Exception ex)
                {
                    if (!(ex is UserDoesNotExistException) &&
                        !(ex is InvalidDisplayNameException) &&
                        !(ex is Tanks2NetworkException))
                    {
                        Logger.Instance.LogUnexpectedException("Exception registering notification channel", ex);
                    }

                    throw;
                }
            }

            throw lastException;
        }

        /// <summary>
        /// Asks the server to clear one game for the user. Only an OK reply completes the call;
        /// ServerError and non-503 web failures are retried.
        /// </summary>
        public static async Task ClearGame(Guid userId, Guid gameId)
        {
            Logger.Instance.Assert(Environment.CurrentManagedThreadId != ScreenManager.Instance.UiThreadId, "Network operation on the UI thread!");

            Exception lastException = new InvalidOperationException();
            for (int i = 0; i < RetryCount; ++i)
            {
                try
                {
                    // Sent to the users endpoint group even though it names a game, with both ids
                    // in the body.
                    HttpWebRequest webRequest = CreatePostRequest("users/cleargame");
                    using (Stream postStream = await webRequest.GetRequestStreamAsync())
                    {
                        ClearGameRequest request = new ClearGameRequest()
                        {
                            UserId = userId,
                            GameId = gameId,
                        };

                        SetStandardRequestFields(request);

                        WriteRequest(postStream, request);
                    }

                    using (WebResponse response = await webRequest.GetResponseAsync())
                    {
                        ClearGameResponse responseContent = ReadResponse<ClearGameResponse>(response);

                        switch (responseContent.ResponseCode)
                        {
                            case (int)ResponseCode.OK:
                                return;

                            case (int)ResponseCode.ServerError:
                                lastException = new Tanks2NetworkException((ResponseCode)responseContent.ResponseCode);
                                break;

                            default:
                                throw new Tanks2NetworkException((ResponseCode)responseContent.ResponseCode);
                        }
                    }
                }
                catch (WebException ex)
                {
                    HttpWebResponse response = ex.Response as HttpWebResponse;
                    if (response != null && response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        throw;
                    }

                    lastException = ex;
                }
                catch (Exception ex)
                {
                    if (!(ex is UserDoesNotExistException) &&
                        !(ex is InvalidDisplayNameException) &&
                        !(ex is Tanks2NetworkException))
                    {
                        Logger.Instance.LogUnexpectedException("Exception clearing game", ex);
                    }

                    throw;
                }
            }

            throw lastException;
        }

        /// <summary>
        /// Sends a batch of earnable transactions and returns a balance built from the Xp, Coins
        /// and Purchases values in the server's reply.
        /// </summary>
        public static async Task<EarnablesBalance> PostEarnables(Guid userId, List<EarnableTransaction> transactions)
        {
            Logger.Instance.Assert(Environment.CurrentManagedThreadId != ScreenManager.Instance.UiThreadId, "Network operation on the UI thread!");

            Exception lastException = new InvalidOperationException();
            for (int i = 0; i < RetryCount; ++i)
            {
                try
                {
                    HttpWebRequest webRequest = CreatePostRequest("users/postearnables");
                    using (Stream postStream = await webRequest.GetRequestStreamAsync())
                    {
                        // The caller's transaction list is placed in the request as is and
                        // serialized again on each attempt.
                        PostEarnablesRequest request = new PostEarnablesRequest()
                        {
                            UserId = userId,
                            Transactions = transactions,
                        };

                        SetStandardRequestFields(request);

                        WriteRequest(postStream, request);
                    }

                    using (WebResponse response = await webRequest.GetResponseAsync())
                    {
                        PostEarnablesResponse earnablesResponse = ReadResponse<PostEarnablesResponse>(response);

                        switch (earnablesResponse.ResponseCode)
                        {
                            case (int)ResponseCode.OK:
                                // The balance comes entirely from the reply, so it reflects
                                // whatever the server holds, not a sum computed on the client.
                                return new EarnablesBalance()
                                {
                                    Xp = earnablesResponse.Xp,
                                    Coins = earnablesResponse.Coins,
                                    Purchases = earnablesResponse.Purchases,
                                };

                            case (int)ResponseCode.ServerError:
                                lastException = new Tanks2NetworkException((ResponseCode)earnablesResponse.ResponseCode);
                                break;

                            default:
                                throw new Tanks2NetworkException((ResponseCode)earnablesResponse.ResponseCode);
                        }
                    }
                }
                catch (WebException ex)
                {
                    HttpWebResponse response = ex.Response as HttpWebResponse;
                    if (response != null && response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        throw;
                    }

                    lastException = ex;
                }
                catch (Exception ex)
                {
                    if (!(ex is UserDoesNotExistException) &&
                        !(ex is InvalidDisplayNameException) &&
                        !(ex is Tanks2NetworkException))
                    {
                        Logger.Instance.LogUnexpectedException("Exception posting earnables", ex);
                    }

                    throw;
                }
            }

            throw lastException;
        }

        /// <summary>
        /// Sends a change in time played, wins and losses. It returns a StatsRecord built from the
        /// numbers in the server's reply, not from the delta that was sent.
        /// </summary>
        public static async Task<StatsRecord> UpdateStats(Guid userId, StatsRecord deltaStats)
        {
            // Unlike the other calls, this check tolerates a missing ScreenManager, so the method
            // can be called before the screen system exists.
            Logger.Instance.Assert((ScreenManager.Instance == null) || (Environment.CurrentManagedThreadId != ScreenManager.Instance.UiThreadId), "Network operation on the UI thread!");

            Exception lastException = new InvalidOperationException();
            for (int i = 0; i < RetryCount; ++i)
            {
                try
                {
                    HttpWebRequest webRequest = CreatePostRequest("users/updatestats");
                    using (Stream postStream = await webRequest.GetRequestStreamAsync())
                    {
                        // Time played is sent as whole seconds and the cast truncates. A delta of
                        // 90.7 seconds goes up as 90, and the fraction is dropped on every call.
                        UpdateStatsRequest request = new UpdateStatsRequest()
                        {
                            UserId = userId,
                            ChangeInSecondsPlayed = (int)deltaStats.TimePlayed.TotalSeconds,
                            ChangeInWins = deltaStats.Wins,
                            ChangeInLosses = deltaStats.Losses,
                        };

                        SetStandardRequestFields(request);

                        WriteRequest(postStream, request);
                    }

                    using (WebResponse response = await webRequest.GetResponseAsync())
                    {
                        UpdateStatsResponse statsResponse = ReadResponse<UpdateStatsResponse>(response);

                        switch (statsResponse.ResponseCode)
                        {
                            case (int)ResponseCode.OK:
                                // The reply's seconds are turned back into a TimeSpan; wins and
                                // losses are copied as received.
                                return new StatsRecord() {
                                    TimePlayed = TimeSpan.FromSeconds(statsResponse.SecondsPlayed),
                                    Wins = statsResponse.Wins,
                                    Losses = statsResponse.Losses,
                                };

                            case (int)ResponseCode.ServerError:
                                lastException = new Tanks2NetworkException((ResponseCode)statsResponse.ResponseCode);
                                break;

                            default:
                                throw new Tanks2NetworkException((ResponseCode)statsResponse.ResponseCode);
                        }
                    }
                }
                catch (WebException ex)
                {
                    HttpWebResponse response = ex.Response as HttpWebResponse;
                    if (response != null && response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        throw;
                    }

                    lastException = ex;
                }
                catch (Exception ex)
                {
                    if (!(ex is UserDoesNotExistException) &&
                        !(ex is InvalidDisplayNameException) &&
                        !(ex is Tanks2NetworkException))
                    {
                        Logger.Instance.LogUnexpectedException("Exception updating stats", ex);
                    }

                    throw;
                }
            }

            throw lastException;
        }

        /// <summary>
        /// Posts a chat message for the game from the given player index. On success it returns the
        /// same message text that was passed in, not anything read from the reply.
        /// </summary>
        public static async Task<string> PostMessage(Guid userId, Guid gameId, int playerIndex, string message)
        {
            Logger.Instance.Assert(Environment.CurrentManagedThreadId != ScreenManager.Instance.UiThreadId, "Network operation on the UI thread!");

            Exception lastException = new InvalidOperationException();
            for (int i = 0; i < RetryCount; ++i)
            {
                try
                {
                    // The player index is sent alongside the player id, so the server gets both
                    // the user and the seat in the game.
                    HttpWebRequest webRequest = CreatePostRequest("games/postmessage");
                    using (Stream postStream = await webRequest.GetRequestStreamAsync())
                    {
                        PostMessageRequest request = new PostMessageRequest()
                        {
                            PlayerId = userId,
                            GameId = gameId,
                            PlayerIndex = playerIndex,
                            Message = message,
                        };

                        SetStandardRequestFields(request);

                        WriteRequest(postStream, request);
                    }

                    using (WebResponse response = await webRequest.GetResponseAsync())
                    {
                        PostMessageResponse responseContent = ReadResponse<PostMessageResponse>(response);

                        switch (responseContent.ResponseCode)
                        {
                            case (int)ResponseCode.OK:
                                // The response content is used only for its code; the returned
                                // string is the caller's own argument.
                                return message;

                            case (int)ResponseCode.ServerError:
                                lastException = new Tanks2NetworkException((ResponseCode)responseContent.ResponseCode);
                                break;

                            default:
                                throw new Tanks2NetworkException((ResponseCode)responseContent.ResponseCode);
                        }
                    }
                }
                catch (WebException ex)
                {
                    HttpWebResponse response = ex.Response as HttpWebResponse;
                    if (response != null && response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        throw;
                    }

                    lastException = ex;
                }
                catch (Exception ex)
                {
                    if (!(ex is UserDoesNotExistException) &&
                        !(ex is InvalidDisplayNameException) &&
                        !(ex is Tanks2NetworkException))
                    {
                        Logger.Instance.LogUnexpectedException("Exception posting message", ex);
                    }

                    throw;
                }
            }

            throw lastException;
        }


        /// <summary>
        /// Turns a game state into the JSON of NetworkTypes.GameState, the form CovertToGameData reads
        /// back. Null becomes an empty string, so the server receives "" rather than the JSON literal null.
        /// </summary>
        public static string SerializeGameState(GameData gameData)
        {
            if (gameData == null)
            {
                return String.Empty;
            }

            // ConvertGameState first maps the engine's GameData onto the network type, so the JSON
            // has the network layout rather than the engine classes' fields.
            return JsonConvert.SerializeObject(NetworkTypeConversion.ConvertGameState(gameData));
        }

        /// <summary>
        /// Builds the POST for one endpoint from ServerAddress or a built-in API base, then api/,
        /// then the endpoint name. Example: apiName users/cleargame gives the base followed by
        /// api/users/cleargame. The declared content type is UTF-8 JSON, matching what WriteRequest
        /// writes.
        /// </summary>
        private static HttpWebRequest CreatePostRequest(string apiName)
        {
            Uri baseUri = new Uri((ServerAddress ?? "https://api.example/") + "api/" + apiName);
            // The cast assumes an http or https address. Because callers invoke this inside their
            // try, a bad address surfaces through their general handler, logged and rethrown.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(baseUri);
            request.Method = "POST";
            request.ContentType = "application/json; charset=utf-8";
            return request;
        }

        /// <summary>
        /// Fills the fields that RequestBase shares across every request type from platform
        /// settings and the game configuration. It is called once per attempt, just before the body
        /// is written.
        /// </summary>
        private static void SetStandardRequestFields(RequestBase request)
        {
            request.DeviceId = PlatformDependencies.Settings.DeviceId;
            request.Platform = (int)PlatformDependencies.Platform;
            request.RuleSetVersion = GameConfig.Instance.CurrentRuleSetVersion;
        }

        /// <summary>
        /// Writes request as JSON onto the request stream. Disposing the StreamWriter flushes the
        /// text and closes postStream, completing the body before the caller asks for the response.
        /// The caller's using then disposes the stream a second time, which Stream allows.
        /// </summary>
        private static void WriteRequest<T>(Stream postStream, T request)
        {
            // The writer's default encoding is UTF-8 without a byte-order mark, which agrees with
            // the charset declared in CreatePostRequest.
            using (StreamWriter sw = new StreamWriter(postStream))
            {
                // A serializer with default settings is created per call, so property names and
                // formats follow Json.NET defaults on both request and reply.
                JsonSerializer serializer = new JsonSerializer();
                serializer.Serialize(sw, request);
            }
        }

        /// <summary>
        /// Parses the whole response body as JSON into T. The caller keeps the WebResponse in its
        /// own using block; this reader closes only the response stream.
        /// </summary>
        private static T ReadResponse<T>(WebResponse response)
        {
            using (StreamReader sr = new StreamReader(response.GetResponseStream()))
            {
                JsonSerializer serializer = new JsonSerializer();
                // Json.NET returns object, hence the cast. A body that does not fit T throws here,
                // and the API methods treat that as an unexpected exception to log and rethrow.
                T responseContent = (T)serializer.Deserialize(sr, typeof(T));
                return responseContent;
            }
        }
    }
}
