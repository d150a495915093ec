namespace Achievements
{
    /// <summary>
    /// The live value of one achievement stat, made from its definition. The value starts at zero
    /// and is set back to zero by Reset.
    /// </summary>
    public abstract class StatData
    {
        protected readonly StatDefinition definition;

        protected StatData(StatDefinition definition)
        {
            this.definition = definition;
        }

        public StatAPIName GetStatAPIName()
        {
            return definition.statAPIName;
        }

        /// <summary>
        /// The key the stat is stored under.
        /// </summary>
        public string GetStatAPINameStr()
        {
            return definition.statAPIName.ToString();
        }

        public bool IsUploaded()
        {
            return definition.isUploaded;
        }

        public bool IsUploadedWhenUpdated()
        {
            return definition.uploadWhenUpdated;
        }

        public bool AllowChangeInMainMenu()
        {
            return definition.allowChangeInMainMenu;
        }

        /// <summary>
        /// The value as achievement progress is measured.
        /// </summary>
        public abstract float GetProgressValue();

        public abstract void Reset();
    }

    public class IntStatData : StatData
    {
        public int value;

        public IntStatData(StatDefinition definition) : base(definition)
        {
        }

        public override float GetProgressValue()
        {
            return value;
        }

        public override void Reset()
        {
            value = 0;
        }
    }

    public class FloatStatData : StatData
    {
        public float value;

        public FloatStatData(StatDefinition definition) : base(definition)
        {
        }

        public override float GetProgressValue()
        {
            return value;
        }

        public override void Reset()
        {
            value = 0f;
        }
    }

    /// <summary>
    /// A ratio of two Float stats (nominator over denominator), bound once every stat exists. value
    /// holds the last ratio worked out by the stats module.
    /// </summary>
    public class AverageStatData : StatData
    {
        public float value;

        private FloatStatData nominator;
        private FloatStatData denominator;

        public AverageStatData(StatDefinition definition) : base(definition)
        {
        }

        public StatAPIName GetNominatorStatAPIName()
        {
            return definition.nominatorStatAPIName;
        }

        public StatAPIName GetDenominatorStatAPIName()
        {
            return definition.denominatorStatAPIName;
        }

        public void BindStats(FloatStatData nominator, FloatStatData denominator)
        {
            this.nominator = nominator;
            this.denominator = denominator;
        }

        public float GetNominatorValue()
        {
            return nominator != null ? nominator.value : 0f;
        }

        public double GetDenominatorValue()
        {
            return denominator != null ? denominator.value : 0d;
        }

        public override float GetProgressValue()
        {
            return value;
        }

        public override void Reset()
        {
            value = 0f;
        }
    }
}
