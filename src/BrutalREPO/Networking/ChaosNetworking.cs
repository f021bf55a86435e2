using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using BrutalREPO.Core;

namespace BrutalREPO.Networking
{
    // Синхронизация активных ивентов через custom-свойства комнаты Photon.
    // Хост публикует id ивентов, жертву кражи, номер ролла и сид имён; клиенты читают их
    // в OnRoomPropertiesUpdate и применяют локально.
    internal class ChaosNetworking : IInRoomCallbacks
    {
        private static ChaosNetworking _instance;
        /// <summary>
        /// -1 means no roll processed yet. Published roll numbers start at 1.
        /// </summary>
        private static int _lastProcessedSeq = -1;
        // комната, к которой относятся _lastProcessedSeq и _lastTrickSeq: хост другой комнаты считает заново
        private static Room _seqRoom;
        private const string EventIdsKey = "ChaosEventIds";
        private const string StealVictimKey = "ChaosStealVictim";
        private const string RollSeqKey = "ChaosRollSeq";
        private const string NameSeedKey = "ChaosNameSeed";
        // Синхронизация эффекта "Trick or treat"
        private const string TrickSeqKey = "ChaosTrickSeq";
        private const string TrickEffectKey = "ChaosTrickEffect";
        private const string TrickSeedKey = "ChaosTrickSeed";
        /// <summary>
        /// 0 means no trick processed. Any other received number counts as new.
        /// </summary>
        private static int _lastTrickSeq = 0;

        // Регистрируется один раз как получатель колбэков комнаты
        public static void EnsureRegistered()
        {
            // Repeated calls do not add a second callback target.
            if (_instance != null) return;
            _instance = new ChaosNetworking();
            PhotonNetwork.AddCallbackTarget(_instance);
        }

        // локальный монотонный счётчик роллов хоста
        private static int _localRollSeq;

        // Хост: публикует текущий ролл в свойства комнаты.
        // (stealVictimSteamId — steamID жертвы кражи или "" если кражи нет)
        public static void PublishToRoom(List<ChaosEvent> events, string stealVictimSteamId, int nameSeed)
        {
            if (!SemiFunc.IsMultiplayer() || !PhotonNetwork.InRoom) return; // singleplayer/offline: nothing to publish
            // With a local counter of 3, the candidate is 4. If the room already holds 7, 8 is
            // published instead.
            _localRollSeq = NextSeq(RollSeqKey, _localRollSeq + 1);
            // Ids must not contain commas, because readers split this string on ','.
            string ids = string.Join(",", events.Select(e => e.Id));
            PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable
            {
                [EventIdsKey] = ids,
                [StealVictimKey] = stealVictimSteamId ?? "",
                [RollSeqKey] = _localRollSeq,
                [NameSeedKey] = nameSeed,
            });
        }
        // Тот же паттерн для эффекта "Trick or treat"
        public static void PublishTrick(int seq, int effect, int seed)
        {
            if (!SemiFunc.IsMultiplayer() || !PhotonNetwork.InRoom) return;
            PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable
            {
                [TrickSeqKey] = NextSeq(TrickSeqKey, seq),
                [TrickEffectKey] = effect,
                [TrickSeedKey] = seed,
            });
        }

        // Новый хост продолжает номер, уже опубликованный в комнате прежним хостом: иначе гости примут его за применённый
        private static int NextSeq(string key, int seq) =>
            PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue(key, out var p) && p is int published && published >= seq ? published + 1 : seq;

        // Читает уже опубликованный ролл из свойств комнаты (например, после входа в комнату)
        public static void TryReadFromRoomNow()
        {
            if (!PhotonNetwork.InRoom || PhotonNetwork.CurrentRoom == null) return;
            ApplyFromProperties(PhotonNetwork.CurrentRoom.CustomProperties);
        }

        private static void ApplyFromProperties(Hashtable properties)
        {
            // A room change clears both counters before any key check, so numbers from the old
            // room never block the new one.
            if (_seqRoom != PhotonNetwork.CurrentRoom) { _seqRoom = PhotonNetwork.CurrentRoom; _lastProcessedSeq = -1; _lastTrickSeq = 0; }
            // Trick-only updates have no event ids and stop here, after the room check has already
            // run.
            if (!properties.TryGetValue(EventIdsKey, out var raw)) return;
            // уже обработанный номер ролла повторно не применяется
            int seq = properties.TryGetValue(RollSeqKey, out var s) && s is int si ? si : -1;
            // A missing or non-int roll number (-1) is never treated as seen, so such updates are
            // always reapplied.
            if (seq >= 0 && seq == _lastProcessedSeq) return;
            var list = new List<ChaosEvent>();
            if (raw is string ids && !string.IsNullOrEmpty(ids))
            {
                foreach (string id in ids.Split(','))
                {
                    // Ids unknown to this client's EventTable are dropped silently.
                    if (EventTable.TryGetById(id, out var e)) list.Add(e);
                }
            }
            string stealVictimSteamId = null;
            if (properties.TryGetValue(StealVictimKey, out var rawStealVictim))
            {
                string stealVictimString = rawStealVictim as string;
                // Empty string is the published form of "no victim" and is mapped back to null.
                stealVictimSteamId = string.IsNullOrEmpty(stealVictimString) ? null : stealVictimString;
            }
            // A missing seed falls back to 0, so name picks still match across clients.
            int nameSeed = properties.TryGetValue(NameSeedKey, out var rawNameSeed) && rawNameSeed is int ns ? ns : 0;
            _lastProcessedSeq = seq;
            EventState.SetActive(list, stealVictimSteamId, nameSeed);
            EventApplier.TryApplyLocalPlayerEffects();
        }

        // ---- IInRoomCallbacks ----
        // Хост уже применил ролл локально, поэтому свои же обновления игнорирует.
        public void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
        {
            // The master client already applied the roll locally.
            if (SemiFunc.IsMasterClient()) return;
            ApplyFromProperties(propertiesThatChanged); // первым: забывает номера прежней комнаты
            TryApplyTrick(propertiesThatChanged);
        }
        private static void TryApplyTrick(Hashtable properties)
        {
            if (!(properties.TryGetValue(TrickSeqKey, out var sObj) && sObj is int seq && seq != _lastTrickSeq))
                return;
            // The number is recorded before the effect and active checks, so a skipped trick is
            // still consumed.
            _lastTrickSeq = seq;
            if (!(properties.TryGetValue(TrickEffectKey, out var eObj) && eObj is int effect)) return;
            int eventSeed = properties.TryGetValue(TrickSeedKey, out var svObj) && svObj is int sv ? sv : 0;
            // Ignored unless the Trick or treat event is active on this client.
            if (!EventState.TrickOrTreatActive) return;
            TrickOrTreat.Apply((TrickOrTreat.Effect)effect, eventSeed);
        }
        public void OnPlayerEnteredRoom(Player newPlayer) { }
        public void OnPlayerLeftRoom(Player otherPlayer) { }
        public void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { }
        public void OnMasterClientSwitched(Player newMasterClient) { }
    }
}
