/*
 * Tests the add-in's learning curve by running activities through the Simulator and comparing the
 * spans it returns with exact tick values. The items in each run differ in their LearningCurveRate
 * user field. Helpers build items, activities and a simulator over given items.
 */
using System.Collections.Generic;
using System.Linq;
using PT.Scheduler;
using PT.Scheduler.Simulation;
using Xunit;

namespace TorviMex.Sample.LearningCurve.Tests
{
    public class LearningCurveTests
    {
        /// <summary>
        /// A null rate leaves the item with no LearningCurveRate field at all, which differs from a
        /// field that holds a non-decimal value.
        /// </summary>
        static Item MakeItem(long a_id, object a_rate)
        {
            Item item = new Item { Id = new BaseId(a_id), Name = "Item" + a_id };
            if (a_rate != null)
            {
                item.UserFields.Add(new UserField("LearningCurveRate", a_rate));
            }
            return item;
        }

        /// <summary>
        /// Products keep the given order. Passing none gives an operation with no product.
        /// </summary>
        static InternalActivity MakeActivity(long a_ticks, params Item[] a_products)
        {
            InternalOperation op = new InternalOperation();
            op.Products.AddRange(a_products.Select(i => new Product(i)));
            return new InternalActivity { Operation = op, StandardProcessingTicks = a_ticks };
        }

        /// <summary>
        /// The Simulator creates every concrete customization found in the assembly that holds
        /// LearningCurve.
        /// </summary>
        static Simulator MakeSimulator(params Item[] a_items)
        {
            ScenarioDetail sd = new ScenarioDetail();
            sd.ItemManager.AddRange(a_items);
            return new Simulator(sd, typeof(LearningCurve).Assembly);
        }

        [Fact]
        public void SpanShrinksWithEachScheduledOperationAndRestartsEachRun()
        {
            Item widget = MakeItem(1, 0.1M);
            Simulator sim = MakeSimulator(widget);
            List<InternalActivity> activities = Enumerable.Range(0, 7).Select(_ => MakeActivity(1000, widget)).ToList();
            // With rate 0.1 and 1000 standard ticks, the first span expected is 1.5 times
            // standard. It then drops by 100 ticks (0.1 of standard) for each earlier operation of
            // the same item, levelling at 1000 from the sixth one on.
            long[] expected = { 1500, 1400, 1300, 1200, 1100, 1000, 1000 };

            Assert.Equal(expected, sim.Run(activities));
            // The second Run must give the same spans. Run calls SimulationInitialization on each
            // OperationScheduled customization before scheduling, so this reset relies on that
            // call.
            Assert.Equal(expected, sim.Run(activities));
        }

        [Fact]
        public void OnlyTheFirstProductsDecimalRateLengthensItsOwnCount()
        {
            Item noField = MakeItem(1, null);
            Item text = MakeItem(2, "0.1");
            Item a = MakeItem(3, 0.1M);
            Item b = MakeItem(4, 0.1M);
            Simulator sim = MakeSimulator(noField, text, a, b);

            List<long> spans = sim.Run(new[]
            {
                MakeActivity(1000, noField),
                MakeActivity(1000, text),
                MakeActivity(1000),
                MakeActivity(999, a),
                MakeActivity(1000, b),
                MakeActivity(1000, a),
                MakeActivity(1000, noField, b),
                MakeActivity(1000, b),
            });

            // A missing field, a text rate and an operation without products all keep the standard
            // span. 999 ticks at a's first count gives 1499. b keeps its own count, so its first
            // span is 1500 while a's second is 1400. The activity led by noField keeps 1000, and
            // the final 1400 shows it left b's count unchanged.
            Assert.Equal(new long[] { 1000, 1000, 1000, 1499, 1500, 1400, 1000, 1400 }, spans);
        }
    }
}
