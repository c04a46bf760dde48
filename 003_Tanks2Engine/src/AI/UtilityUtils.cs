/*
 * Score arithmetic: a weighted blend, a 1/(x+1) falloff (0 gives 1, 1 gives 0.5), a probabilistic
 * OR (0.5 with 0.5 gives 0.75), and a boost that closes a fraction of the gap to 1 (0.6 boosted by
 * 0.5 gives 0.8).
 */
namespace Tanks2Engine.AI
{
    public static class UtilityUtils
    {
        public static double MixUtilities(double utility1, double utility2, double weighting)
        {
            return utility1*weighting + utility2*(1 - weighting);
        }

        public static double ComputeFalloff(double value)
        {
            return 1.0/(value + 1);
        }

        public static double AddUtilities(double utility1, double utility2)
        {
            return utility1 + utility2 - utility1*utility2;
        }

        public static double BoostUtility(double utility, double by)
        {
            return utility + (1-utility)*by;
        }
    }
}
