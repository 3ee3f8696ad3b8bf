/*
 * Defines the hardcore score record, its text formatting and the dependency-injection installer
 * for hardcore scenes. HardcoreScoreData holds a level's turns, time and bonus flags, and Merge
 * combines two records by keeping the better value of each. HardcoreStringFormatter renders the
 * timer and turn texts. HardcoreContext binds the scene components, inventories, stopwatch, move
 * counter and signals that HardcoreGameManager and the UI receive by injection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Entities.Human;
using UnityEngine;

namespace HardcoreMode {
    [Serializable]
    public struct HardcoreScoreData {
        public int   levelBuildIndex;
        public int   movesCounter;
        [SerializeField]
        float m_time;
        public bool gotTimeBonus;
        public bool gotMoveCounterBonus;
        
        public HardcoreScoreData(int levelBuildIndex, int movesCounter, TimeSpan time) : this() {
            this.levelBuildIndex = levelBuildIndex;
            this.movesCounter    = movesCounter;
            this.time            = time;
        }

        public TimeSpan time {
            get => TimeSpan.FromSeconds(m_time);
            set => m_time = (float) value.TotalSeconds;
        }

        /// <summary>
        /// Build index comes from a if it is positive, otherwise from b, otherwise an error is
        /// logged and it stays 0.
        /// </summary>
        public static HardcoreScoreData Merge(HardcoreScoreData a, HardcoreScoreData b) {
            var merged = new HardcoreScoreData();
            if       (a.levelBuildIndex > 0) merged.levelBuildIndex = a.levelBuildIndex;
            else if (b.levelBuildIndex > 0) merged.levelBuildIndex = b.levelBuildIndex;
            else Debug.LogError($"Impossivel definir \"levelBuildIndex\" ao resultado do merge, já que ambos \"a\"({a.levelBuildIndex}) e \"b\"({b.levelBuildIndex}) tem valores invalidos");

            float min = Mathf.Min(a.m_time, b.m_time);
            float max = Mathf.Max(a.m_time, b.m_time);
            // The smaller time wins unless it is negative: 30 and 45 give 30, but -5 and 45 give
            // 45.
            merged.m_time = min >= 0 ? min : max;
            // Fewer turns is better, and a bonus earned in either record is kept.
            merged.movesCounter  = Mathf.Min(a.movesCounter, b.movesCounter);
            merged.gotTimeBonus  = a.gotTimeBonus || b.gotTimeBonus;
            merged.gotMoveCounterBonus = a.gotMoveCounterBonus || b.gotMoveCounterBonus;
            return merged;
        }
        
        public override string ToString() => $"levelBuildIndex: {levelBuildIndex}, movesCounter: {movesCounter}, time: {time}";

        /// <summary>
        /// Retorna um countador completo, plenamente concluido, para testes de concluição
        /// </summary>
        public static HardcoreScoreData Full(int index) => new HardcoreScoreData(index, 99, TimeSpan.Zero);
    }
    
    public static class HardcoreStringFormatter {
        /// <summary>
        /// Minutes and seconds use TimeSpan's components, so hours are dropped: 3725 s (1 h 2 m 5
        /// s) shows "02:05:00".
        /// </summary>
        public static string TimeToString(TimeSpan time) {
            var sb = new StringBuilder();
            // A negative span gets one leading sign and absolute parts, so -5.5 s shows
            // "-00:05:50".
            bool isNegative = time.TotalSeconds < 0;
            if (isNegative) sb.Append('-');

            // Milliseconds 0..999 are padded to three digits and cut to their first two, the
            // hundredths: 50 shows as "05" and 456 as "45", not a rounded hundredths value.
            string milliseconds = Mathf.Abs(time.Milliseconds).ToString( "000");
            if (milliseconds.Length > 2) milliseconds = milliseconds.Remove(2);
            
            sb.AppendFormat("{0:00}:{1:00}:{2}", Mathf.Abs(time.Minutes), Mathf.Abs(time.Seconds), milliseconds);
            
            return sb.ToString();
        }
        
        /// <summary>
        /// Uses a fixed English word, for example 3 and 10 giving "3/10 Turns".
        /// </summary>
        public static string TurnCounterToString(int turns, int maxTurns) => string.Format("{0}/{1} Turns", turns, maxTurns);
    }

    namespace Internal {
        using System;
        using Menus.InGame;
        using Project.HardcoreMode;
        using Services;
        using TMPro;
        using UnityEngine.SceneManagement;
        using Zenject;

        [CreateAssetMenu(fileName = "HardcoreContext", menuName = "Installers/HardcoreContext")]
        public class HardcoreContext : ScriptableObjectInstaller<HardcoreContext> {
            /// <summary>
            /// Most scene objects are bound with FromComponentInHierarchy and AsSingle, so each
            /// resolves to one instance found in the scene.
            /// </summary>
            public override void InstallBindings() {
                Container.Bind<InGameUI>().FromComponentInHierarchy().AsSingle();
                Container.Bind<IGameManager>().To<HardcoreGameManager>().FromComponentInHierarchy().AsSingle();
                // The key button is resolved through InGameUI's keyImage, so it depends on
                // InGameUI being bound above.
                Container.Bind<GameObject>().WithId("ui.keyButton").FromMethod(context => Container.Resolve<InGameUI>().keyImage.gameObject).AsSingle("ui.keyButton");
                Container.Bind<MenuManager>().FromComponentInHierarchy().AsSingle();
                Container.Bind<CameraController>().FromComponentInHierarchy().AsSingle();
                Container.Bind<Camera>().FromMethod(_ => Camera.main).AsSingle();
                Container.Bind<TemporaryInventory>().AsSingle();
                Container.BindInterfacesAndSelfTo<GameplayInventory>().AsSingle();
                Container.Bind<Player>().FromComponentInHierarchy().AsSingle();
                Container.Bind<HardcoreGameUI>().FromComponentInHierarchy().AsSingle();
                
                // These Ids match the ones HardcoreGameManager injects, letting it write to
                // HardcoreGameUI's texts without referencing that component.
                Container.Bind<TextMeshProUGUI>().WithId("timerText").FromMethod(context => context.Container.Resolve<HardcoreGameUI>().timerText);
                Container.Bind<TextMeshProUGUI>().WithId("moveCounterText").FromMethod(context => context.Container.Resolve<HardcoreGameUI>().moveCounterText);
                
                // StopWatch and MovementCounter are single instances bound to their interfaces as
                // well as their own types.
                Container.BindInterfacesAndSelfTo<StopWatch>().AsSingle();
                Container.BindInterfacesAndSelfTo<MovementCounter>().AsSingle();
                // Each signal used in the scene has to be declared here before it can be fired or
                // subscribed.
                Container.DeclareSignal<EntityMoveSignal>();
                Container.DeclareSignal<TurnChangedSignal>();
                Container.DeclareSignal<PlayerDieSignal>();
                Container.DeclareSignal<PlayerEndTurnSignal>();
                Container.DeclareSignal<PlayerStopsAtEndTriggerSignal>();
            }
        }
    }
}
