/*
 * Serialized configuration for when dialogs may appear and which transition-help prefabs to use.
 * Each DialogEntry ties a UIDialogType to a priority for each surface moment and to parameter
 * sets, each a condition list plus one throttle. Each SurfaceMomentEntry covers a flag combination
 * of moments and splits priorities into inclusive ranges, each with session and per-moment limits
 * and optional per-dialog overrides. Transition help has a default prefab list plus overrides
 * chosen by type and a level range. The classes only hold data and do simple first-match lookups;
 * Compare is the one shared helper for applying a Comparison to two values.
 */
using System;
using System.Collections.Generic;
using leash.core.config;
using leash.game.resourcemanager;
using UnityEngine;

namespace leash.game.ui
{
    /// <summary>
    /// Every list getter returns the live serialized list rather than a copy, so changes made
    /// through it alter the asset's data.
    /// </summary>
    public class DialogConfig : ConfigAsset<DialogConfig>
    {
        [SerializeField]
        private List<DialogEntry> m_DialogEntries = new List<DialogEntry>();

        [SerializeField]
        private List<TransitionHelpOverride> m_TransitionHelpOverrides = new List<TransitionHelpOverride>();

        [SerializeField]
        private List<WeakAssetReference> m_DefaultTransitionHelpPrefabs = new List<WeakAssetReference>();

        [SerializeField]
        private List<SurfaceMomentEntry> m_SurfaceMomentEntries = new List<SurfaceMomentEntry>();

        public List<DialogEntry> DialogEntries { get { return m_DialogEntries; } }

        public List<TransitionHelpOverride> TransitionHelpOverrides { get { return m_TransitionHelpOverrides; } }

        public List<WeakAssetReference>
            DefaultTransitionHelpPrefabs { get { return m_DefaultTransitionHelpPrefabs; } }

        public List<SurfaceMomentEntry> SurfaceMomentEntries { get { return m_SurfaceMomentEntries; } }

        /// <summary>
        /// Each value is a distinct bit, so one field can name several moments. For example,
        /// RoundWin | RoundLoss = 2 | 4 = 6, which covers both.
        /// </summary>
        [Flags]
        public enum SurfaceMomentType
        {
            OnLoad = 1 << 0,
            RoundWin = 1 << 1,
            RoundLoss = 1 << 2,
            SagaMapLoad = 1 << 3,
            OutOfEnergy = 1 << 4,
            CanceledCoinPurchase = 1 << 5,
            ReturnFromBackground = 1 << 6,
        }

        /// <summary>
        /// Invalid is -1, so the following members count from 0: PerSessionCount = 0 up to
        /// NoThrottle = 4. Unity stores enum fields as these integers, so inserting or reordering
        /// members changes what saved assets mean.
        /// </summary>
        public enum SurfaceParameterThrottleType
        {
            Invalid = -1,
            PerSessionCount,
            WithinEndOfContent,
            PerDuration,
            SessionsSinceUpdate,
            NoThrottle,
        }

        /// <summary>
        /// Invalid is -1 and the rest count from 0 (RequiredOnlineState = 0 up to
        /// NoRequestsSentOverPeriod = 10); reordering shifts stored values the same way.
        /// </summary>
        public enum SurfaceParameterConditionType
        {
            Invalid = -1,
            RequiredOnlineState,
            BuildVersion,
            Probability,                // The probability a dialog type should surface (50% dialog type will surface 50% of time. First dialog entry in order to fit requirements and surface occurs). 

            MaxLevelCompleted,          // In-game
            DialogViewCount,            // Backend (how many times user has seen dialogs)
            SpenderStatus,              // Backend (user's spender status)
            ConsecutiveWinCount,        // In-game (How many wins in a row the user has had)
            ConnectedToFacebook,        // Backend
            NumberOfFacebookFriends,    // Backend

            NoParameters,               // No params BE/GM for you
            NoRequestsSentOverPeriod,   // PER-1421 - no requests on whatever date it is.
        }

        /// <summary>
        /// There is no Invalid member, so a fresh TransitionHelpOverride defaults to
        /// LoadingSpecificLevel (0).
        /// </summary>
        public enum TransitionHelpOverrideType
        {
            LoadingSpecificLevel,
            MaxLevelCompleted,
        }

        /// <summary>
        /// Reads as "a comparison b" using the sign of a.CompareTo(b). For example, Compare(5.0,
        /// 3.0, GreaterThan) gets a positive result and returns true, while Compare(3.0, 3.0,
        /// NotEqualTo) gets 0 and returns false. A null reference-type a throws, and a Comparison
        /// value outside the listed members returns false.
        /// </summary>
        public static bool Compare<T>(T a, T b, Comparison comparison) where T : IComparable
        {
            var result = a.CompareTo(b);
            switch (comparison)
            {
                case Comparison.EqualTo:
                    return result == 0;
                case Comparison.GreaterOrEqualTo:
                    return result >= 0;
                case Comparison.GreaterThan:
                    return result > 0;
                case Comparison.LessOrEqualTo:
                    return result <= 0;
                case Comparison.LessThan:
                    return result < 0;
                case Comparison.NotEqualTo:
                    return result != 0;
            }
            return false;
        }

        /// <summary>
        /// The values are numbered explicitly because they are serialized. default(Comparison) is
        /// EqualTo, so a new condition compares for equality.
        /// </summary>
        public enum Comparison
        {
            EqualTo = 0,        // "=" operator
            LessOrEqualTo = 1,  // "<=" operator
            GreaterOrEqualTo = 2, // ">=" operator
            LessThan = 3,         // "<" operator
            GreaterThan = 4,      // ">" operator
            NotEqualTo = 5        // "!=" operator
        }

        /// <summary>
        /// One alternative set of surfacing rules: a list of conditions plus one throttle. The
        /// Throttle can be replaced wholesale, while Conditions is changed only through the
        /// returned list.
        /// </summary>
        [Serializable]
        public class DialogSurfaceParameter
        {
            [SerializeField]
            private List<DialogSurfaceParameterCondition>
                m_Conditions = new List<DialogSurfaceParameterCondition>();

            [SerializeField]
            private DialogSurfaceParameterThrottle
                m_Throttle = new DialogSurfaceParameterThrottle();

            public List<DialogSurfaceParameterCondition> Conditions { get { return m_Conditions; } }

            public DialogSurfaceParameterThrottle Throttle { get { return m_Throttle; } set { m_Throttle = value; } }
        }

        /// <summary>
        /// A new condition starts with ConditionType Invalid, value 0 and comparison EqualTo. The
        /// numeric and string values sit side by side, and this class does not say which one a
        /// given type uses.
        /// </summary>
        [Serializable]
        public class DialogSurfaceParameterCondition
        {
            [SerializeField]
            private double m_ConditionValue;

            [SerializeField]
            private Comparison m_ValueComparison;

            [SerializeField]
            private SurfaceParameterConditionType
                m_ConditionType = SurfaceParameterConditionType.Invalid;

            [SerializeField]
            private string m_ConditionString = string.Empty;

            public SurfaceParameterConditionType ConditionType
            {
                get { return m_ConditionType; }
                set { m_ConditionType = value; }
            }


            public double ConditionValue { get { return m_ConditionValue; } set { m_ConditionValue = value; } }
            public string ConditionString
            {
                get { return m_ConditionString; }
                set { m_ConditionString = value; }
            }
            public Comparison ValueComparison { get { return m_ValueComparison; } set { m_ValueComparison = value; } }
        }

        /// <summary>
        /// A new throttle starts with ThrottleType Invalid and ThrottleValue 0.
        /// </summary>
        [Serializable]
        public class DialogSurfaceParameterThrottle
        {
            [SerializeField]
            private double m_ThrottleValue;

            [SerializeField]
            private SurfaceParameterThrottleType
                m_ThrottleType = SurfaceParameterThrottleType.Invalid;

            public SurfaceParameterThrottleType ThrottleType
            {
                get { return m_ThrottleType; }
                set { m_ThrottleType = value; }
            }

            public double ThrottleValue { get { return m_ThrottleValue; } set { m_ThrottleValue = value; } }
        }

        /// <summary>
        /// Priority of the owning dialog for one SurfaceMomentType value, which may be a flag
        /// combination.
        /// </summary>
        [Serializable]
        public class DialogPriority
        {
            [SerializeField]
            private SurfaceMomentType m_SurfaceMoment;

            [SerializeField]
            private int m_Priority;

            public SurfaceMomentType SurfaceMoment { get { return m_SurfaceMoment; } set { m_SurfaceMoment = value; } }

            public int Priority { get { return m_Priority; } set { m_Priority = value; } }
        }

        [Serializable]
        public class DialogEntry
        {
            [SerializeField]
            private UIDialogType m_DialogType = UIDialogType.None;

            [SerializeField]
            private List<DialogPriority> m_Priorities = new List<DialogPriority>();

            [SerializeField]
            private List<DialogSurfaceParameter>
                m_Parameters = new List<DialogSurfaceParameter>();

            public UIDialogType DialogType { get { return m_DialogType; } set { m_DialogType = value; } }

            public List<DialogPriority> Priorities { get { return m_Priorities; } }

            public List<DialogSurfaceParameter> Parameters { get { return m_Parameters; } }

            /// <summary>
            /// Matches by exact equality, so an entry stored as RoundWin | RoundLoss does not match
            /// a lookup for RoundWin alone. With duplicates, the first entry wins. For example,
            /// with priorities {RoundWin: 5, RoundLoss: 3}, RoundLoss gives 3 and OnLoad gives -1.
            /// </summary>
            public int GetPriority(SurfaceMomentType surfaceMomentType)
            {
                DialogPriority dialogPriority =
                    Priorities.Find(p => p.SurfaceMoment == surfaceMomentType);

                return dialogPriority == null ? -1 : dialogPriority.Priority;
            }
        }

        /// <summary>
        /// Both level bounds default to 0; only the stored fields are defined here, and how the
        /// range is applied is not.
        /// </summary>
        [Serializable]
        public class TransitionHelpOverride
        {
            [SerializeField]
            private TransitionHelpOverrideType m_OverrideType;

            [SerializeField]
            private int m_LevelRangeMin;

            [SerializeField]
            private int m_LevelRangeMax;

            [SerializeField]
            private List<WeakAssetReference> m_TransitionHelpPrefabs = new List<WeakAssetReference>();

            public TransitionHelpOverrideType OverrideType { get { return m_OverrideType; } set { m_OverrideType = value; } }
            public int LevelRangeMin { get { return m_LevelRangeMin; } set { m_LevelRangeMin = value; } }
            public int LevelRangeMax { get { return m_LevelRangeMax; } set { m_LevelRangeMax = value; } }

            public List<WeakAssetReference> TransitionHelpPrefabs { get { return m_TransitionHelpPrefabs; } }
        }

        /// <summary>
        /// SurfaceMomentTypes is a flag set, so one entry can govern several moments with the same
        /// priority ranges.
        /// </summary>
        [Serializable]
        public class SurfaceMomentEntry
        {
            [SerializeField]
            private SurfaceMomentType m_SurfaceMomentTypes;

            [SerializeField]
            private List<PriorityRangeThrottle> m_PriorityRanges = new List<PriorityRangeThrottle>();

            public SurfaceMomentType SurfaceMomentTypes
            {
                get { return m_SurfaceMomentTypes; }
                set { m_SurfaceMomentTypes = value; }
            }

            public List<PriorityRangeThrottle> PriorityRanges { get { return m_PriorityRanges; } }

            /// <summary>
            /// Returns the first range where PriorityMin &lt;= priority &lt;= PriorityMax, both
            /// ends inclusive, or null when none matches. With a single default range 0..999,
            /// priority 1000 gives null, and so does the -1 that GetPriority returns for an
            /// unlisted moment.
            /// </summary>
            public PriorityRangeThrottle GetPriorityRange(int priority)
            {
                return PriorityRanges.Find(p => p.PriorityMin <= priority && p.PriorityMax >= priority);
            }
        }

        /// <summary>
        /// A new range spans 0..999 and both of its limits start at -1. Overlapping ranges are
        /// allowed, but GetPriorityRange uses only the first one listed.
        /// </summary>
        [Serializable]
        public class PriorityRangeThrottle
        {
            [SerializeField]
            private int m_PriorityMin;

            [SerializeField]
            private int m_PriorityMax = 999;

            [SerializeField]
            private int m_PerSessionLimit = -1;

            [SerializeField]
            private int m_PerSurfaceMomentLimit = -1;

            [SerializeField]
            private List<DialogSurfaceMomentOverride> m_DialogOverrides = new List<DialogSurfaceMomentOverride>();

            public int PriorityMin { get { return m_PriorityMin; } set { m_PriorityMin = value; } }

            public int PriorityMax { get { return m_PriorityMax; } set { m_PriorityMax = value; } }

            public int PerSessionLimit { get { return m_PerSessionLimit; } set { m_PerSessionLimit = value; } }

            public int PerSurfaceMomentLimit
            {
                get { return m_PerSurfaceMomentLimit; }
                set { m_PerSurfaceMomentLimit = value; }
            }

            public List<DialogSurfaceMomentOverride> DialogOverrides { get { return m_DialogOverrides; } }

            /// <summary>
            /// Returns the first override whose DialogTypes contains the dialog, or null. A dialog
            /// listed in two overrides always gets the earlier one.
            /// </summary>
            public DialogSurfaceMomentOverride GetDialogOverride(UIDialogType dialogType)
            {
                return m_DialogOverrides.Find(d => d.DialogTypes.Contains(dialogType));
            }
        }

        /// <summary>
        /// Limits shared by every dialog type in the list; both start at -1 like those on
        /// PriorityRangeThrottle.
        /// </summary>
        [Serializable]
        public class DialogSurfaceMomentOverride
        {
            [SerializeField]
            private List<UIDialogType> m_DialogTypes = new List<UIDialogType>();

            [SerializeField]
            private int m_PerSessionLimit = -1;

            [SerializeField]
            private int m_PerSurfaceMomentLimit = -1;

            public List<UIDialogType> DialogTypes { get { return m_DialogTypes; } }

            public int PerSessionLimit { get { return m_PerSessionLimit; } set { m_PerSessionLimit = value; } }

            public int PerSurfaceMomentLimit
            {
                get { return m_PerSurfaceMomentLimit; }
                set { m_PerSurfaceMomentLimit = value; }
            }
        }
    }
}
