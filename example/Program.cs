// The game's part, played by the stand-in game: it loads the mod, builds a flat meter, runs
// products through it and works the inspector, printing the screen after each step.
using Calrero.FlowMeter;
using Calrero.FlowMeter.Core;
using Mafi.Core;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Products;
using Stubs;
using UnityEngine;
using UnityEngine.UIElements;

var game = new Game();
var ironOre = new ProductProto("IronOre", "Iron ore", "Assets/Products/IronOre.svg");
var coal = new ProductProto("Coal", "Coal", "Assets/Products/Coal.svg");
game.LoadMod(new FlowMeterMod());

// The art is missing: a blank placeholder model with the two objects that the view looks for.
var prototype = game.Protos.Get<LayoutEntityProto>(FlowMeterIds.Entities.FlowMeterFlat);
var model = new GameObject(prototype.PrefabPath);
new GameObject("CanvasHeapScaler").transform.SetParent(model.transform);
var scanGraphic = new GameObject("ImageScanGraphic");
scanGraphic.transform.SetParent(model.transform);
scanGraphic.AddComponent<Animator>();
game.Models.AddPrefab(prototype.PrefabPath, model);

var meter = game.Add(new FlowMeterEntity(prototype));
meter.Output = new ProductStorage(int.MaxValue);

// 14½ game months: iron ore on every second tick, 2 to 8 at a time as the months go by; coal on
// every third tick; a frame after every tick.
int ticks = 29 * Calendar.TicksPerMonth / 2;
for (int tick = 0; tick < ticks; tick++)
{
    game.Tick();
    if (tick % 2 == 0) meter.ReceiveAsMuchAs(ironOre, 2 + 2 * (int)(game.Calendar.Ticks / Calendar.TicksPerMonth % 4));
    if (tick % 3 == 0) meter.ReceiveAsMuchAs(coal, 1);
    game.RenderFrame(new GameTime(false, 1));
}
var animator = game.Views[meter].gameObject.GetComponentsInChildren<Animator>(true).Single();
Console.WriteLine($"== Scan animation: {animator.Triggers.Count} \"{animator.Triggers[0]}\" triggers in {ticks} frames; {meter.TotalItemsScanned} items scanned");

game.OpenInspector(meter);
Console.WriteLine($"== The inspector after {ticks} ticks (year {game.Calendar.CurrentDate.Year}, month {game.Calendar.CurrentDate.Month})");
Console.Write(game.RenderScreen());

var icon = Game.Tree(game.Ui.Root).First(element => element.name == ironOre.IconPath);
icon.worldBound = new Rect(1400, 300, 32, 32);
icon.SendEvent(new MouseEnterEvent());
Console.WriteLine("== Pointer on the iron ore icon: the popup");
Console.Write(game.RenderScreen(game.Ui.Root.Children().Last()));

icon.SendEvent(new MouseLeaveEvent());
game.AdvanceUiClock(200);
Console.WriteLine("== Pointer gone, 200 ms later");
Console.Write(game.RenderScreen());

Game.Tree(game.Ui.Root).First(element => element.name == "Assets/Unity/UserInterface/General/Repeat.svg").SendEvent(new ClickEvent());
game.UiUpdate();
Console.WriteLine("== Reset clicked");
Console.Write(game.RenderScreen());
