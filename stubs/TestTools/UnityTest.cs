// Stands in for Unity's test tools: [UnityTest] makes a method returning IEnumerator an NUnit test ([Values]
// parameters combine as with [Test]). The test is run by stepping its enumerator on the Unity stand-in's frame
// loop: each `yield return null` runs one frame (FrameLoop.RunFrame), a nested IEnumerator (a
// CustomYieldInstruction too) is stepped in place, and any other yield instruction (WaitForSeconds,
// AsyncOperation, a Coroutine) is waited out frame by frame through a coroutine of the stand-in. An exception
// or a failed assert fails the test; [SetUp], [TearDown] and [Timeout] apply as to any NUnit test.
using System;
using System.Collections;
using System.Collections.Generic;
using NUnit.Framework;
using NUnit.Framework.Interfaces;
using NUnit.Framework.Internal;
using NUnit.Framework.Internal.Builders;
using NUnit.Framework.Internal.Commands;

namespace UnityEngine.TestTools
{
    [AttributeUsage(AttributeTargets.Method)]
    public class UnityTestAttribute : CombiningStrategyAttribute, ITestBuilder, ISimpleTestBuilder, IImplyFixture, IWrapTestMethod
    {
        public UnityTestAttribute() : base(new CombinatorialStrategy(), new ParameterDataSourceProvider()) { }

        /// <summary>With parameters: one test per combination of their values.</summary>
        IEnumerable<TestMethod> ITestBuilder.BuildFrom(IMethodInfo method, Test suite)
        {
            foreach (var test in base.BuildFrom(method, suite))
                yield return Runnable(test);
        }

        /// <summary>Without parameters: one test.</summary>
        TestMethod ISimpleTestBuilder.BuildFrom(IMethodInfo method, Test suite) =>
            Runnable(new NUnitTestCaseBuilder().BuildTestMethod(method, suite, null));

        /// <summary>NUnit refuses a test method that returns a value it is not told to expect; here the value is the test's steps.</summary>
        static TestMethod Runnable(TestMethod test)
        {
            var reason = test.Properties.Get(PropertyNames.SkipReason) as string;
            if (test.RunState == RunState.NotRunnable && reason != null && reason.Contains("non-void return value")
                && test.Method.ReturnType.IsType(typeof(IEnumerator)))
            {
                test.RunState = RunState.Runnable;
                test.Properties[PropertyNames.SkipReason].Clear();
            }
            return test;
        }

        public TestCommand Wrap(TestCommand command) => new StepCommand(command);

        /// <summary>Takes the place of the plain method call: gets the enumerator and steps it to its end.</summary>
        sealed class StepCommand : DelegatingTestCommand
        {
            public StepCommand(TestCommand inner) : base(inner) { }

            public override TestResult Execute(TestExecutionContext context)
            {
                try
                {
                    Step((IEnumerator)Test.Method.Invoke(context.TestObject, Test.Arguments));
                    context.CurrentResult.SetResult(ResultState.Success);
                    if (context.CurrentResult.AssertionResults.Count > 0)
                        context.CurrentResult.RecordTestCompletion();
                }
                catch (Exception e)
                {
                    context.CurrentResult.RecordException(e);
                }
                return context.CurrentResult;
            }
        }

        static void Step(IEnumerator steps)
        {
            while (steps.MoveNext())
            {
                if (steps.Current == null)
                    FrameLoop.RunFrame();
                else if (steps.Current is IEnumerator nested)
                    Step(nested);
                else
                    WaitOut(steps.Current);
            }
        }

        static void WaitOut(object instruction)
        {
            var runner = new GameObject("UnityTest wait").AddComponent<Runner>();
            Object.DontDestroyOnLoad(runner.gameObject);
            var done = false;
            runner.StartCoroutine(Wait(instruction, () => done = true));
            while (!done)
                FrameLoop.RunFrame();
            Object.Destroy(runner.gameObject);
        }

        static IEnumerator Wait(object instruction, Action done)
        {
            yield return instruction;
            done();
        }

        sealed class Runner : MonoBehaviour { }
    }
}
