// Does the host's part: reads a plan file, loads the add-in into the stand-in simulation and
// prints each activity's scheduled span.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using PT.Scheduler;
using PT.Scheduler.Simulation;
using PT.Scheduler.Simulation.Customizations;

// Reads the plan file named by the first argument and builds items and activities from it. Items
// may carry a LearningCurveRate user field. It then loads every customization from the add-in's
// assembly into a Simulator over those items and prints each one's name and description. Finally
// it runs the activities in file order and prints one line per activity: its first product's name
// or "-", its standard ticks, and the span the run gave it.
ScenarioDetail sd = new ScenarioDetail();
Dictionary<string, Item> items = new Dictionary<string, Item>();
List<InternalActivity> activities = new List<InternalActivity>();

foreach (string line in File.ReadLines(args[0]))
{
    // The limit of three parts keeps any inner spaces inside the last field. Blank or
    // whitespace-only lines give no parts and are skipped, as are lines starting with #. For
    // example, "item widget 0.1" gives item, widget, 0.1.
    string[] parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    if (parts.Length == 0 || parts[0].StartsWith('#'))
    {
        continue;
    }
    if (parts[0] == "item")
    {
        // Ids count up from 1 in file order. A repeated item name makes items.Add throw.
        Item item = new Item { Id = new BaseId(items.Count + 1), Name = parts[1] };
        if (parts.Length > 2)
        {
            // A rate that parses as a decimal under the invariant culture (so "0.1", not "0,1") is
            // stored as a decimal. Anything else stays the raw string.
            object value = decimal.TryParse(parts[2], NumberStyles.Number, CultureInfo.InvariantCulture, out decimal rate) ? rate : parts[2];
            item.UserFields.Add(new UserField("LearningCurveRate", value));
        }
        items.Add(item.Name, item);
        sd.ItemManager.Add(item);
    }
    else if (parts[0] == "op")
    {
        InternalOperation op = new InternalOperation();
        // "-" means an operation with no product. Any other name must come from an earlier item
        // line, or the lookup throws. An op line needs both fields, or parts[2] throws.
        if (parts[1] != "-")
        {
            op.Products.Add(new Product(items[parts[1]]));
        }
        activities.Add(new InternalActivity { Operation = op, StandardProcessingTicks = long.Parse(parts[2], CultureInfo.InvariantCulture) });
    }
}

Simulator sim = new Simulator(sd, typeof(TorviMex.Sample.LearningCurve.LearningCurve).Assembly);
foreach (Customization c in sim.Customizations)
{
    Console.WriteLine($"{c.Name}: {c.Description}");
}
List<long> spans = sim.Run(activities);
for (int i = 0; i < activities.Count; i++)
{
    // spans[i] belongs to activities[i] because Run adds one span per activity, in order.
    Console.WriteLine($"{activities[i].Operation.Products.FirstOrDefault()?.Item.Name ?? "-"} {activities[i].StandardProcessingTicks} -> {spans[i]}");
}
