// Stands in for Zenject's ZenjectIntegrationTestFixture (test-only). Here: PreInstall resets the Unity stand-in
// (FrameLoop.Reset, so each test starts clean) and gives a fresh Container, a child of the project context's as in
// Unity, so the project-wide bindings resolve; the test binds into it; PostInstall initializes the project
// container, then creates this container's NonLazy bindings and calls its IInitializables.
using UnityEngine;

namespace Zenject
{
    public abstract class ZenjectIntegrationTestFixture
    {
        protected DiContainer Container { get; private set; }

        protected void PreInstall()
        {
            FrameLoop.Reset();
            Container = ProjectContext.Instance.Container.CreateSubContainer();
        }

        protected void PostInstall()
        {
            ProjectContext.InitializeExisting();
            Container.CreateNonLazy();
            Container.Initialize();
        }
    }
}
