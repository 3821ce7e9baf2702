/*
 * Checks property-chain observation, weak property-change binding and the conversion of a
 * JsonElement to a string; both bindings call back once when they are set up and again on a
 * change.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json;
using ExtWebView2.Common;
using PropertyChainObserver;

namespace Scada.Extension.Tests;

public class IdeLogicTests
{
    public class Node : INotifyPropertyChanged
    {
        public Node? Child { get; set; }
        public event PropertyChangedEventHandler? PropertyChanged;
        public void Raise(string name) => PropertyChanged?.Invoke(this, new(name));
    }

    public class Counter
    {
        public int Calls;
        public void Count() => Calls++;
    }

    [Fact]
    public void PropertyChain_ReportsFinalValueOnItsOwnChange()
    {
        var leaf = new Node();
        var seen = new List<object?>();
        using var observer = new Node { Child = leaf }.ObservePropertyChain(x => x.Child, seen.Add);
        leaf.Raise("Any");
        Assert.Equal([leaf, leaf], seen);
    }

    /// <summary>
    /// Kept in its own non-inlined method so that no local in the test's frame still holds the
    /// counter when GC.Collect runs.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static WeakReference BindAndRaise(Node source)
    {
        var counter = new Counter();
        WeakEventHelper.BindPropertyChanged(source, x => x.Child, counter.Count);
        source.Raise(nameof(Node.Child));
        Assert.Equal(2, counter.Calls);
        return new WeakReference(counter);
    }

    [Fact]
    public void WeakBinding_CallsBackAndLetsSubscriberGo()
    {
        var source = new Node();
        WeakReference subscriber = BindAndRaise(source);
        GC.Collect();
        Assert.False(subscriber.IsAlive);
        // Keeps the source alive past the collection, so the counter can only be freed if the
        // binding holds it weakly.
        GC.KeepAlive(source);
    }

    [Fact]
    public void JsonElement_ToStringGivesContent()
    {
        var root = JsonDocument.Parse("""{"s":"a \"b\"","o":{"id":"x"}}""").RootElement;
        Assert.Equal("a \"b\"", root.GetProperty("s").To<string>());
        // An object element gives its raw JSON, while a string element gives its unescaped text.
        Assert.Equal("""{"id":"x"}""", root.GetProperty("o").To<string>());
    }
}
