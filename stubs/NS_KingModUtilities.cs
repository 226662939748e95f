// Stand-in for the King mod utilities: the bank of transformations (forms) with their mastery
// values, the Ki regen bonus, the mod's config, the per-master data store and the per-body bonus
// stats, with only the members that the plug-in and the example call.
using System.Collections.Generic;
using BepInEx.Configuration;
using RoR2;
using UnityEngine;

namespace NS_KingModUtilities
{
    public static class MainPlugin
    {
        public static ConfigEntry<float> Config_KiRegenGainPerMasteryLevel = new ConfigEntry<float>(0.25f);
    }

    public static class KiHandler
    {
        public static float BonusKiRegen { get; private set; }

        public static void AddBonusKiRegen(float amount) => BonusKiRegen += amount;
    }

    public class RuntimeTransformationValues
    {
        private int currentLevel;
        private float currentExp;

        public RuntimeTransformationValues() => CalculateExpReqForNextLevel();

        public bool HasBeenUsed { get; set; }
        public bool IsAvailable { get; set; }
        public float ExpReqForNextLevel { get; private set; }

        public int GetCurrentLevel() => currentLevel;
        public void SetCurrentLevel(int level) => currentLevel = level;
        public float GetCurrentExp() => currentExp;
        public void SetCurrentExp(float exp) => currentExp = exp;

        /// <summary>Each level needs 100 exp more than the one before it.</summary>
        public void CalculateExpReqForNextLevel() => ExpReqForNextLevel = 100f * (currentLevel + 1);
    }

    public class RuntimeTransformationState
    {
        private readonly string name;

        public RuntimeTransformationState(string name) => this.name = name;

        public RuntimeTransformationValues RuntimeValues { get; set; } = new RuntimeTransformationValues();

        public string GetName() => name;
    }

    /// <summary>A main form, whose mastery levels raise Ki regen.</summary>
    public class MainTransformationState : RuntimeTransformationState
    {
        public MainTransformationState(string name) : base(name)
        {
        }
    }

    public static class TransformationBank
    {
        private static readonly List<RuntimeTransformationState> states = new List<RuntimeTransformationState>();

        public static void AddRuntimeTransformation(RuntimeTransformationState state) => states.Add(state);
        public static int GetRuntimeTransformationsCount() => states.Count;
        public static RuntimeTransformationState GetRuntimeTransformationState(int index) => states[index];
        public static int FindRuntimeTransformationIndex(string name) => states.FindIndex(state => state.GetName() == name);
    }

    public class CustomDataHandler : MonoBehaviour
    {
        private readonly Dictionary<string, int> values = new Dictionary<string, int>();

        public int Get(string key, int defaultValue) => values.TryGetValue(key, out var value) ? value : defaultValue;
        public void SetIntValue(string key, int value) => values[key] = value;
    }

    public class BonusStatHandler : MonoBehaviour
    {
        /// <summary>The damage bonus, in percent, that Training Weight gives.</summary>
        public float trainingDamageBonus;

        public static BonusStatHandler GetForBody(CharacterBody body) => body ? body.GetComponent<BonusStatHandler>() : null;
    }
}
