/*
 * Stretches the processing time of operations whose first product's item has a decimal
 * LearningCurveRate user field, so early runs of a product take longer and later runs approach
 * normal speed. At simulation start, the OperationScheduled customization builds a new
 * LearningCurveData from the scenario's items. It hands that data to the LearningCurve
 * customization it found in RestoreReferences. Each scheduled operation raises a per-item counter,
 * and LearningCurve turns that counter into a multiplier on the processing span of later
 * activities. Counts restart whenever the simulation is initialized, because the data object is
 * rebuilt.
 */
using System;
using System.Collections.Generic;
using PT.Scheduler;
using PT.Scheduler.Simulation.Customizations;
using PT.Scheduler.Simulation;

namespace TorviMex.Sample.LearningCurve
{
    public class LearningCurve : RequiredCapacityCustomization
    {
        #region Overrides
        public override string Name { get { return "Learning Curve"; } }
        public override string Description { get { return "Product learning curve. Products are produced faster over time based on Item UDfs"; } }
        #endregion

        #region Variables
        private LearningCurveData m_data = null;
        #endregion

        #region Behavior
        /// <summary>
        /// Relies on SetLearningCurveData having run before any capacity calculation, because
        /// m_data is used without a null check. Only the operation's first product decides the
        /// rate.
        /// </summary>
        protected override void AfterRequiredCapacityCalculation(BaseActivity a_activity, BaseResource a_resource, RequiredCapacityChangeHelper a_rc, long a_startTicks)
        {
            InternalActivity ia = a_activity as InternalActivity;
            if (ia != null)
            {
                if (ia.Operation.Products.Count > 0)
                {
                    decimal rate = m_data.GetRateModifier(ia.Operation.Products[0].Item.Id);
                    // Zero means the item has no learning curve. A tracked item always yields at
                    // least 1, so the span is never shortened below its computed value.
                    if(rate != 0M)
                    {
                        // Ceiling rounds fractional ticks up: 1000 ticks at rate 1.25 becomes
                        // 1250, and 1001 ticks at rate 1.5 gives 1501.5, stored as 1502.
                        long newTicks = (long)Math.Ceiling(a_rc.RequiredCapacityChanger.ProcessingSpan.TimeSpanTicks * rate);

                        a_rc.RequiredCapacityChanger.ProcessingSpan = new RequiredSpan(newTicks, false);
                    }
                }
            }
        }
        #endregion

        #region Internal methods
        internal void SetLearningCurveData(LearningCurveData a_data)
        {
            this.m_data = a_data;
        }
        #endregion
    }

    /// <summary>
    /// This class is not a customization but is part of a customization's solution.
    /// </summary>
    internal class LearningCurveData
    {
        const string c_udfFieldName = "LearningCurveRate";
        /// <summary>
        /// Keyed by item Id. Only items with a decimal LearningCurveRate user field get an entry.
        /// </summary>
        readonly Dictionary<BaseId, ProductLearningCurve> m_productLearningCurves = new Dictionary<BaseId, ProductLearningCurve>();

        #region Constructors
        internal LearningCurveData(ScenarioDetail a_sd)
        {
            foreach (Item item in a_sd.ItemManager)
            {
                if (item.UserFields?.Find(c_udfFieldName)?.DataValue is decimal)
                {
                    // Dictionary.Add throws if two items share the same Id.
                    m_productLearningCurves.Add(item.Id, new ProductLearningCurve(item));
                }
            }
        }
        #endregion

        #region Behavior
        #region OnSchedule
        /// <summary>
        /// Operations without products are ignored, and only the first product's item is counted.
        /// </summary>
        internal void OperationScheduled(InternalOperation a_op)
        {
            if (a_op.Products.Count > 0)
            {
                if (m_productLearningCurves.TryGetValue(a_op.Products[0].Item.Id, out var productLearningCurve))
                {
                    productLearningCurve.OperationScheduled(a_op);
                }
            }
        }
        #endregion

        #region Items
        /// <summary>
        /// Returns 0 for untracked items, which LearningCurve treats as no adjustment.
        /// </summary>
        public decimal GetRateModifier(BaseId a_itemId)
        {
            if (m_productLearningCurves.TryGetValue(a_itemId, out ProductLearningCurve plc))
            {
                return plc.GetRateModifier();
            }
            return 0M;
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// This class is not a customization. It is part of a customization's solution.
    /// </summary>
    internal class ProductLearningCurve
    {
        int m_scheduledCount = 0;
        decimal m_rateChange = 0M;
        /// <summary>
        /// The multiplier used before any operation of this product has been scheduled.
        /// </summary>
        decimal m_startingEfficiency = 1.5M;
        const string c_udfFieldName = "LearningCurveRate";
        #region Constructors
        internal ProductLearningCurve(Item a_item)
        {
            if (a_item.UserFields.Find(c_udfFieldName)?.DataValue is decimal udfValue)
            {
                m_rateChange = udfValue;
            }
        }
        #endregion

        #region Behavior
        #region Scheduled
        internal void OperationScheduled(InternalOperation a_op)
        {
            m_scheduledCount++;
        }
        #endregion

        #region rates
        public decimal GetRateModifier()
        {
            // Each scheduled operation lowers the multiplier by the UDF rate, clamped to 1. With a
            // rate of 0.1, the values run 1.5, 1.4, 1.3, 1.2, 1.1, then stay at 1 from the fifth
            // scheduled operation on.
            decimal multiplier = m_startingEfficiency - (m_scheduledCount * m_rateChange);
            return Math.Max(1M, multiplier);
        }
        #endregion
        #endregion
    }

    class OperationScheduled : PT.Scheduler.Simulation.Customizations.OperationScheduled, ICustomizationRequiresInitialization
    {
        #region Overrides
        public override string Name { get { return "Learning Curve 2"; } }
        public override string Description { get { return "Part of the learning curve add-in"; } }
        #endregion

        #region Variables
        LearningCurveData m_data = null;
        LearningCurve m_learningCurveCustomization = null;
        #endregion

        #region Behavior
        #region Initialization
        /// <summary>
        /// Runs for each simulation and replaces the data, so scheduled counts start at zero. The
        /// LearningCurve instance only receives the data if RestoreReferences has already found
        /// one.
        /// </summary>
        protected override void SimulationInitialization(ScenarioDetail a_sd)
        {
            m_data = new LearningCurveData(a_sd);

            m_learningCurveCustomization?.SetLearningCurveData(m_data);
        }
        #endregion
        #endregion

        #region Internal methods
        #region Scheduled
        protected override void Scheduled(InternalOperation a_io, ref ChangeableOperationValues r_changableOperationValues, ScenarioDetail a_sd, long a_simClock)
        {
            // Feeds each scheduled operation into the counters that later capacity calculations
            // read.
            m_data.OperationScheduled(a_io);
        }
        #endregion

        #region Initialization
        public void InitializeAfterCreation(ScenarioDetail a_sd)
        {
        }

        /// <summary>
        /// Links only to a LearningCurve that is the scenario's scheduler customization. Otherwise,
        /// no LearningCurve receives the data.
        /// </summary>
        public void RestoreReferences(ScenarioDetail a_sd)
        {
            if (a_sd.CustomizationInstances?.SchedulerCustomization is LearningCurve lc)
            {
                m_learningCurveCustomization = lc;
            }
        }

        #endregion
        #endregion
    }
}
