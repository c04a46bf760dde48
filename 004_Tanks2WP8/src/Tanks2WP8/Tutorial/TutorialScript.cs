/*
 * Defines the tutorial as a single iterator. Each yield hands the screen its next step, and the
 * code between yields, including the Logger events, runs only when the screen asks for the
 * following step after the previous one is done. The order is: the map setup; HUD tooltips shown
 * and hidden in pairs around explanatory dialogs; the buy, move and attack sequence; turn
 * submission and the AI turn; power and healing; and capturing a city.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Tanks2Engine.Utilities;

namespace Tanks2WP8.Tutorial
{
    public class TutorialScript : Script
    {
        public override IEnumerable<ScriptAction> GetActions()
        {
            // Logged on the first MoveNext, which happens in the screen's first Update.
            Logger.Instance.LogEvent(InstrumentationConstants.EnterTutorialAction);

            // Must come first, because later steps expect the enemy scouts it places at (7,5) and
            // (11,5).
            yield return new SetupMapAction();

            yield return
                new ModalDialogAction("TRAINING PROGRAM", "Three minutes to master the basics of the game.", "START"
                    , "SKIP");
            // Reached only after the TRAINING PROGRAM dialog step is done. If that step sets
            // ShouldSkip instead, the screen calls HandleBack and this line never runs.
            Logger.Instance.LogEvent(InstrumentationConstants.StartTutorialActon);

            yield return new ShowCornerTooltipsAction();
            yield return
                new ModalDialogAction("BASIC NAVIGATION",
                    "Take a moment to familiarize yourself with the four corners of the screen.", "CONTINUE");
            yield return new HideCornerTooltipsAction();

            yield return new ShowScoreboardTooltipAction();
            Logger.Instance.LogEvent(InstrumentationConstants.GetToTutorialStage2Action);
            yield return
                new ModalDialogAction("SCOREBOARD", "You can view your score at the top of the screen.", "CONTINUE");
            yield return new HideScoreboardTooltipAction();

            yield return new ShowPerksTooltipAction();
            
                yield return
                    new ModalDialogAction("PERKS",
                        "You can view your hero, active perk, and passive perk at the bottom of the screen.",
                        "CONTINUE");
            yield return new HidePerksTooltipAction();

            yield return new BuyScoutAction();
            Logger.Instance.LogEvent(InstrumentationConstants.GetToTutorialStage3Action);

            // These steps depend on each other's map state. The select step expects the scout at
            // (9,1) and leaves it selected. The attack step moves it to (8,5) and attacks (7,5),
            // where SetupMapAction put the 2 HP enemy.
            yield return new MoveAndAttackAction();
            yield return new MoveScoutSelectMoveAction();
            yield return new MoveScoutAttackAction();
            yield return new MoveDoneAction();

            yield return new SubmitTurnAction();
            Logger.Instance.LogEvent(InstrumentationConstants.GetToTutorialStage4Action);

            // These steps run on the turn that SubmitTurnAction advanced to, so they see the turn
            // builder replaced by AdvanceToNextTurn.
            yield return new AiTurnAction();
            yield return new SubmitTurnDoneAction();
            yield return new PowerAction();
            yield return new BoostPowerAction();
            yield return new BoostPowerOptionsAction();
            yield return new HealScoutAction();

            Logger.Instance.LogEvent(InstrumentationConstants.GetToTutorialStage5Action);
            yield return new ActivePerkMessageAction();
            // Expects the scout on (8,5), where the move played by MoveScoutAttackAction left it.
            yield return new MoveScoutToCityAction();
            yield return new CityPointsMessageAction();

            // Logged only after every step up to the city-points message is done, before the final
            // dialog.
            Logger.Instance.LogEvent(InstrumentationConstants.FinishTutorial);
            yield return
                new ModalDialogAction("END OF TRAINING",
                    "Nice job! You've mastered the basics of the game. Continue building your skills by playing against an AI opponent.",
                    "CONTINUE");
        }
    }
}
