// Stand-in for the scheduling host: the types and members the add-in calls, and a plain
// simulation that loads and runs the add-in's customizations as the host does. Not the host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PT.Scheduler.Simulation;
using PT.Scheduler.Simulation.Customizations;

namespace PT.Scheduler
{
    public readonly record struct BaseId(long Value);

    public record UserField(string Name, object DataValue);

    public class UserFieldList : List<UserField>
    {
        public UserField Find(string a_name) { return Find(f => f.Name == a_name); }
    }

    public class Item
    {
        public BaseId Id { get; init; }
        public string Name { get; init; }
        public UserFieldList UserFields { get; } = new UserFieldList();
    }

    public class BaseResource
    {
    }

    public class ScenarioDetail
    {
        public List<Item> ItemManager { get; } = new List<Item>();
        public CustomizationInstances CustomizationInstances { get; } = new CustomizationInstances();
    }
}

namespace PT.Scheduler.Simulation
{
    public record Product(Item Item);

    public class InternalOperation
    {
        public List<Product> Products { get; } = new List<Product>();
    }

    public class BaseActivity
    {
    }

    public class InternalActivity : BaseActivity
    {
        public InternalOperation Operation { get; init; }
        public long StandardProcessingTicks { get; init; }
    }

    public readonly record struct RequiredSpan(long TimeSpanTicks, bool Overrun);

    public class RequiredCapacityChanger
    {
        public RequiredSpan ProcessingSpan { get; set; }
    }

    public class RequiredCapacityChangeHelper
    {
        public RequiredCapacityChanger RequiredCapacityChanger { get; } = new RequiredCapacityChanger();
    }

    public struct ChangeableOperationValues
    {
    }

    /// <summary>
    /// Loads every customization of an add-in assembly and schedules activities back to back on
    /// one resource, calling the customizations' hooks.
    /// </summary>
    public class Simulator
    {
        readonly ScenarioDetail m_sd;
        readonly BaseResource m_resource = new BaseResource();

        public Simulator(ScenarioDetail a_sd, Assembly a_addIn)
        {
            m_sd = a_sd;
            Customizations = a_addIn.GetTypes()
                .Where(t => !t.IsAbstract && typeof(Customization).IsAssignableFrom(t))
                .Select(t => (Customization)Activator.CreateInstance(t, true))
                .ToList();
            a_sd.CustomizationInstances.SchedulerCustomization = Customizations.OfType<RequiredCapacityCustomization>().FirstOrDefault();
            List<ICustomizationRequiresInitialization> inits = Customizations.OfType<ICustomizationRequiresInitialization>().ToList();
            inits.ForEach(c => c.InitializeAfterCreation(a_sd));
            inits.ForEach(c => c.RestoreReferences(a_sd));
        }

        public List<Customization> Customizations { get; }

        /// <summary>Schedules the activities in the order given and returns each one's span in ticks.</summary>
        public List<long> Run(IEnumerable<InternalActivity> a_activities)
        {
            List<OperationScheduled> scheduledHooks = Customizations.OfType<OperationScheduled>().ToList();
            scheduledHooks.ForEach(c => c.SimulationInitialization(m_sd));
            List<long> spans = new List<long>();
            long clock = 0;
            foreach (InternalActivity ia in a_activities)
            {
                RequiredCapacityChangeHelper rc = new RequiredCapacityChangeHelper();
                rc.RequiredCapacityChanger.ProcessingSpan = new RequiredSpan(ia.StandardProcessingTicks, false);
                m_sd.CustomizationInstances.SchedulerCustomization?.AfterRequiredCapacityCalculation(ia, m_resource, rc, clock);
                long span = rc.RequiredCapacityChanger.ProcessingSpan.TimeSpanTicks;
                spans.Add(span);
                clock += span;
                ChangeableOperationValues values = new ChangeableOperationValues();
                foreach (OperationScheduled c in scheduledHooks)
                {
                    c.Scheduled(ia.Operation, ref values, m_sd, clock);
                }
            }
            return spans;
        }
    }
}

namespace PT.Scheduler.Simulation.Customizations
{
    public abstract class Customization
    {
        public abstract string Name { get; }
        public abstract string Description { get; }
    }

    public abstract class RequiredCapacityCustomization : Customization
    {
        protected internal virtual void AfterRequiredCapacityCalculation(BaseActivity a_activity, BaseResource a_resource, RequiredCapacityChangeHelper a_rc, long a_startTicks)
        {
        }
    }

    public abstract class OperationScheduled : Customization
    {
        protected internal virtual void SimulationInitialization(ScenarioDetail a_sd)
        {
        }

        protected internal virtual void Scheduled(InternalOperation a_io, ref ChangeableOperationValues r_changableOperationValues, ScenarioDetail a_sd, long a_simClock)
        {
        }
    }

    public interface ICustomizationRequiresInitialization
    {
        void InitializeAfterCreation(ScenarioDetail a_sd);
        void RestoreReferences(ScenarioDetail a_sd);
    }

    public class CustomizationInstances
    {
        public RequiredCapacityCustomization SchedulerCustomization { get; set; }
    }
}
