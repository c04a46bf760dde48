/*
 * Holds one lazily created, shared set of game tuning values filled in by the private constructor,
 * plus a check for which characters a display name may contain. Callers reach the values through
 * Instance, and every property has a public setter, so a change made through Instance is seen by
 * every later reader.
 */
namespace Tanks2Engine.Config
{
    public class GameConfig
    {
        private static GameConfig _instance;

        /// <summary>
        /// Being private, outside code can get an object only through Instance; the values assigned
        /// here are the defaults each new object starts with.
        /// </summary>
        private GameConfig()
        {
            CurrentRuleSetVersion = 4;
            InitialMoneyForPlayer1 = 200;
            // Player 2 starts 25 ahead of player 1, with 225 against 200.
            InitialMoneyForPlayer2 = 225;
            BaseMoneyEarnedPerTurn = 100;
            InitialUnitHp = 10;
            MedicHealHp = 5;
            CityPointsToWin = 20;
            AttackerKillMoney = 0.3f;
            DefenderKillMoney = 0.3f;
            KillWallMoney = 30;
            CriticalHitChance = 5;
            CriticalHitMultiplier = 2;
            BankerPerkInterestRate = 0.2f;
            PowerBoostMultiplier = 1.6f;
            SpeedBoostMovementModifier = 2;
            PowerForDestroyingUnit = 10;
            PowerForCapturing = 15;
            PowerForLosingAUnit = 50;
            PowerForFinishingATurn = 10;
            PowerForSpawningAHeroUnit = 30;
            PowerForSpawningAUnit = 5;
            PowerForDestroyingAWall = 30;
            ChargeMovementMultiplier = 2;
            AirStrikeDamage = 5;
            XpBoostFactor = 1.1f;
		}

        public static GameConfig Instance
        {
            // Builds the object on the first read, stores it in _instance, and returns that same
            // object on every later read.
            get { return _instance ?? (_instance = new GameConfig()); }
        }

        public static bool IsValidDisplayNameCharacter(char c)
        {
            // Compares char code units against three ASCII ranges, so only unaccented letters and
            // digits pass: 'Q' and '7' return true, while 'é', '_' and a space return false.
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9');
        }
        
        public float XpBoostFactor { get; set; }

        public int CurrentRuleSetVersion { get; set; }

        public int InitialMoneyForPlayer1 { get; set; }

        public int InitialMoneyForPlayer2 { get; set; }

        public int BaseMoneyEarnedPerTurn { get; set; }

        public float BankerPerkInterestRate { get; set; }

        public float PowerBoostMultiplier { get; set; }

        public int SpeedBoostMovementModifier { get; set; }

        public int InitialUnitHp { get; set; }

        public int MedicHealHp { get; set; }

        public int CityPointsToWin { get; set; }

        public int AirStrikeDamage { get; set; }

        public float AttackerKillMoney { get; set; }

        public float DefenderKillMoney { get; set; }

        public int KillWallMoney { get; set; }

        public int PowerForDestroyingUnit { get; set; }

        public int PowerForCapturing { get; set; }

        public int PowerForLosingAUnit { get; set; }

        public int PowerForFinishingATurn { get; set; }

        public int PowerForSpawningAHeroUnit { get; set; }

        public int PowerForSpawningAUnit { get; set; }

        public int PowerForDestroyingAWall { get; set; }

        public int CriticalHitChance { get; set; }

        public float CriticalHitMultiplier { get; set; }

        public float ChargeMovementMultiplier { get; set; }
    }
}
