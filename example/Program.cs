// The start: does the host's part. It loads the module into a composition batch, makes the binder
// through the registered factory, binds a MaskedEdit on a stand-in context to a MaskedEditorFrame,
// applies the mask, then types the characters given and prints the view's text, Value and errors.
// Usage: dotnet run --project example -- "<mask>" "<typed characters>" [regex]
using System;
using Android.App;
using SolmeTix;
using SolmeTix.MaskedEdit;

string mask = args.Length > 0 ? args[0] : "(000) 000-0000";
string typed = args.Length > 1 ? args[1] : "555123a4567";

var batch = new CompositionBatch();
new MaskedEditorModule().RegisterServices(batch);
var binder = batch.ResolveController<MaskedEditWithMaskedEditorFrameBinder>();

var activity = new Activity();
var view = new MaskedEdit(activity);
activity.Window.AddView(view);
var frame = new MaskedEditorFrame { Mask = mask, MaskType = args.Length > 2 && args[2] == "regex" ? MaskType.Regex : MaskType.Standard };
binder.Attach(view, frame);

view.MaskInputRejected += (sender, e) => Console.WriteLine($"rejected at {e.Position}: {e.RejectionHint}");
view.RequestFocus();
foreach (char c in typed)
	view.EditableText.Insert(view.SelectionStart, c.ToString());
view.ClearFocus();

Console.WriteLine($"Text:     {view.Text}");
Console.WriteLine($"Value:    {view.Value}");
Console.WriteLine($"Frame:    {frame.Text}");
Console.WriteLine($"HasError: {view.HasError}");
