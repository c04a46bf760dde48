// TEMPORARY, not project code: bare names of engine types that 003 does not compile yet (the
// engine issue writes them), so that the Platform interfaces, and through PlatformDependencies the
// UI framework, compile meanwhile. Delete this file once 003 defines them (CS0433 points here).
namespace Tanks2Engine.Earnables
{
    public enum Purchasable { }

    public enum DurablePurchase { }
}

namespace Tanks2Engine.Actions
{
    public class GameAction { }
}

namespace Tanks2Engine.Game
{
    public class GameData { }
}

namespace Tanks2Engine.AI
{
    public enum AiSkillLevel { }
}
