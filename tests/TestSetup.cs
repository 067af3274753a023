using System;
using UnityEngine;
using Xunit;

// The engine stand-in is global state: tests run one at a time and each starts from a reset engine.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest : IDisposable
{
    protected EngineTest()
    {
        Engine.Reset();
    }

    public virtual void Dispose()
    {
        Engine.Reset();
    }
}
