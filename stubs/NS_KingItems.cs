// Stand-in for the King items mod: Training Weight, whose count gives its holder a buff.
using NS_KingModUtilities;

namespace NS_KingItems
{
    public static class TrainingWeight
    {
        /// <summary>Each Training Weight gives 2.5 percent damage.</summary>
        private static void UpdateTrainingBuffs(BonusStatHandler stats, int count) => stats.trainingDamageBonus = 2.5f * count;
    }
}
