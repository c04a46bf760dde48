/*
 * Keeps the string literals that instrumentation calls put together into event names, parameter
 * keys and values, so each spelling is written in one place only. Because they are const, any code
 * that uses them gets the literal copied in when it is compiled.
 */
namespace Tanks2WP8
{
    /// <summary>
    /// Event names and parameter keys and values for Logger.LogEvent. Suffixes are appended to a
    /// parameter key (ActivePerkParameter + WinnerSuffix), prefixes go before a Purchasable name.
    /// </summary>
    public static class InstrumentationConstants
    {
        // Game
        public const string NewGameAction = "NewGame";
        public const string JoinGameAction = "JoinGame";
        public const string BuyUnitAction = "BuyUnit";
        public const string CompleteGameAction = "CompleteGame";
        public const string RateGameAction = "RateGame";

        /// <summary>
        /// Parameter keys; adding a suffix from below gives a key for each side, e.g.
        /// ActivePerkParameter + PlayerSuffix gives "ActivePerk_Player".
        /// </summary>
        public const string GameModeParameter = "GameMode";
        public const string MapParameter = "Map";
        public const string HeroParameter = "Hero";
        public const string ActivePerkParameter = "ActivePerk";
        public const string PassivePerkParameter = "PassivePerk";
        public const string SkinParameter = "Skin";
        public const string UnitTypeParameter = "UnitType";
        public const string RatingParameter = "Rating";
        public const string MoveCountParameter = "MoveCount";
        public const string OpponentTypeParameter = "OpponentType";
        public const string WinnerTypeParameter = "WinnerType";
        public const string GameResultParameter = "GameResult";

        /// <summary>
        /// Each suffix starts with an underscore, so the base key and the role stay apart once
        /// joined.
        /// </summary>
        public const string WinnerSuffix = "_Winner";
        public const string LoserSuffix = "_Loser";
        public const string PlayerSuffix = "_Player";
        public const string OpponentSuffix = "_Opponent";

        /// <summary>
        /// Followed by the AI skill level, e.g. "AI_Hard".
        /// </summary>
        public const string AiType = "AI_";
        /// <summary>
        /// These are used as they are, unlike AiType, which needs a skill level added.
        /// </summary>
        public const string HumanType = "Human";
        public const string WonValue = "Won";
        public const string LostValue = "Lost";

        // Tutorial
        public const string EnterTutorialAction = "EnterTutorial";
        /// <summary>
        /// The stage actions run from 2 to 5, between the start and finish actions.
        /// </summary>
        public const string StartTutorialActon = "StartTutorial";
        public const string GetToTutorialStage2Action = "GetToTutorialStage2";
        public const string GetToTutorialStage3Action = "GetToTutorialStage3";
        public const string GetToTutorialStage4Action = "GetToTutorialStage4";
        public const string GetToTutorialStage5Action = "GetToTutorialStage5";
        public const string FinishTutorial = "FinishTutorial";

        // Store
        public const string CoinRefillAction = "CoinRefill";
        /// <summary>
        /// Each prefix ends in an underscore and takes a Purchasable name after it, e.g.
        /// "ConfirmPurchase_" + X gives "ConfirmPurchase_X"; CoinRefillAction above takes nothing
        /// added.
        /// </summary>
        public const string InitiateRefillActionPrefix = "InitiateRefill_";
        public const string RefillCompleteActionPrefix = "RefillComplete_";
        public const string ConfirmPurchaseActionPrefix = "ConfirmPurchase_";
        public const string PurchaseCompleteActionPrefix = "PurchaseComplete_";
    }
}
