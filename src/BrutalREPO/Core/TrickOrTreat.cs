using HarmonyLib;
using UnityEngine;
using BrutalREPO.Networking;

namespace BrutalREPO.Core
{
    // Trick or Treat!: раз в Plugin.TrickIntervalSeconds хост выбирает мини-эффект, применяет его у себя
    // и публикует гостям; сила эффекта берётся из сида, поэтому у всех игроков она одинакова.
    internal static class TrickOrTreat
    {
        internal enum Effect { Heal, Hurt, Haste, Slow }

        private static readonly System.Random Rng = new System.Random();
        private static float _timer;
        // растёт через уровни: гости пропускают номер, который уже применили
        private static int _seq;
        // действующий эффект скорости (Haste / Slow)
        private static float _speedMultiplier = 1f;
        private static float _speedSecondsLeft;

        // На каждом старте уровня: таймер интервала и действующий эффект сбрасываются.
        public static void ResetRuntime()
        {
            _timer = 0f;
            _speedSecondsLeft = 0f;
        }

        // Только хост (или одиночная игра), пока событие активно и уровень сгенерирован.
        public static void HostTick()
        {
            if (!SemiFunc.IsMasterClientOrSingleplayer() || !EventState.TrickOrTreatActive) return;
            if (LevelGenerator.Instance == null || !LevelGenerator.Instance.Generated) return;
            _timer += Time.deltaTime;
            if (_timer < Plugin.TrickIntervalSeconds.Value) return;
            _timer = 0f;
            var effect = (Effect)Rng.Next(4);
            int seed = Rng.Next();
            Apply(effect, seed);
            ChaosNetworking.PublishTrick(++_seq, (int)effect, seed);
        }

        // Применяет эффект к локальному игроку: лечение / урон 10-30 % макс. здоровья, скорость x1.5 / x0.5 на 10-20 с.
        public static void Apply(Effect effect, int seed)
        {
            var rng = new System.Random(seed);
            bool treat = effect == Effect.Heal || effect == Effect.Haste;
            if (effect == Effect.Heal || effect == Effect.Hurt)
            {
                PlayerAvatar avatar = SemiFunc.PlayerAvatarLocal();
                if (avatar == null || avatar.playerHealth == null) return;
                int maxHealth = Traverse.Create(avatar.playerHealth).Field("maxHealth").GetValue<int>();
                int amount = Mathf.Max(1, Mathf.RoundToInt(maxHealth * (0.1f + 0.2f * (float)rng.NextDouble())));
                if (effect == Effect.Heal) avatar.playerHealth.Heal(amount, true);
                else avatar.playerHealth.Hurt(amount, false);
            }
            else
            {
                _speedMultiplier = effect == Effect.Haste ? 1.5f : 0.5f;
                _speedSecondsLeft = 10f + 10f * (float)rng.NextDouble();
            }
            Color color = treat ? new Color(0.3f, 1f, 0.4f) : new Color(1f, 0.5f, 0.1f);
            SemiFunc.UIFocusText(treat ? "Treat!" : "Trick!", color, color, 2f);
        }

        // Каждый кадр PlayerController.Update: держит эффект скорости на локальном игроке, пока не выйдет время.
        public static void TickTimedReverts()
        {
            if (_speedSecondsLeft <= 0f) return;
            _speedSecondsLeft -= Time.deltaTime;
            PlayerController controller = PlayerController.instance;
            if (_speedSecondsLeft > 0f && controller != null) controller.OverrideSpeed(_speedMultiplier, 0.1f);
        }
    }
}
