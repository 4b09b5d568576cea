/*
 * Binds Xbox controllers to player characters. Start binds the first controller to the
 * PlayerController already in the scene; afterwards, Back on an unbound controller 1 to 4 spawns
 * PlayerPrefab and binds it to the first unused of four PlayerInfo IDs. RegisterControllerToPlayer
 * links both ways, with the player getting the source and the source targeting the player, records
 * the pair and raises OnPlayerAdded. InputSource is the abstract base a device source implements
 * for buttons and axes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XboxCtrlrInput;

namespace PlayerInput {
    public class InputManager : MonoBehaviour {
        public PlayerController PlayerPrefab;
        Dictionary<XboxController, InputSource<PlayerController>> controllersToInput = new Dictionary<XboxController, InputSource<PlayerController>>();
        /// <summary>
        /// PlayerInfo is a struct, so the set matches entries by their ID value.
        /// </summary>
        HashSet<PlayerInfo> usedPlayers = new HashSet<PlayerInfo>();
        public static readonly List<PlayerInfo> PotentialPlayers = new List<PlayerInfo>() { new PlayerInfo { ID = 1 }, new PlayerInfo { ID = 2 }, new PlayerInfo { ID = 3 }, new PlayerInfo { ID = 4 } };

        public struct PlayerInfo {
            public int ID;
        }

        void Start() {
            RegisterControllerToPlayer(XboxController.First, FindObjectOfType<PlayerController>(), PotentialPlayers[0]);
        }

        public enum UICorner {
            TopLeft, TopRight, BottomLeft, BottomRight
        }

        public IEnumerable<PlayerController> ActivePlayers {
            get { return controllersToInput.Values.Select(source => source.Target); }
        }

        public Action OnPlayerAdded;

        void Update() {
            // Controller numbers 1 to 4 are cast to XboxController; the ContainsKey check keeps
            // Back from rebinding a controller.
            for (int i = 1; i <= 4; i++) {
                var controller = (XboxController)i;
                if (XCI.GetButtonDown(XboxButton.Back, controller) && !controllersToInput.ContainsKey(controller)) {
                    PlayerInfo? newPlayerInfo = null;
                    foreach (var p in PotentialPlayers) {
                        if (!usedPlayers.Contains(p)) {
                            newPlayerInfo = p;
                            break;
                        }
                    }

                    // When all four IDs are used the press is ignored.
                    if (newPlayerInfo != null) {
                        var playerController = Instantiate(PlayerPrefab).GetComponentInChildren<PlayerController>();
                        RegisterControllerToPlayer(controller, playerController, newPlayerInfo.Value);
                    }
                }
            }
        }

        public void RegisterControllerToPlayer(XboxController controller, PlayerController p, PlayerInfo newPlayerInfo) {
            var source = new XboxControllerInputSource<PlayerController>(controller);
            p.SetInput(source, newPlayerInfo);
            source.SetTarget(p);
            // Dictionary.Add throws on a controller already present, which Update's ContainsKey
            // check avoids.
            controllersToInput.Add(controller, source);
            usedPlayers.Add(newPlayerInfo);

            if (OnPlayerAdded != null)
                OnPlayerAdded();
        }

        void ResolutionChanged(int width, int height) {
            foreach (var input in controllersToInput.Values.Select(input => input.Target)) {

            }
        }
    }

    public abstract class InputSource<TTarget> where TTarget : MonoBehaviour {
        TTarget target;

        public enum InputButton {
            MenuSelect, MenuCancel, MakePile, DestroyPile
        }
        public enum InputAxis {
            MoveX, MoveY, MenuX, MenuY, RakeX, RakeY
        }

        public abstract bool ButtonPressedThisFrame(InputButton button);
        public abstract bool ButtonReleasedThisFrame(InputButton button);
        public abstract bool ButtonDown(InputButton button);

        public abstract float Axis(InputAxis axis);

        public void Vibrate(float time, float left, float right) { }

        public TTarget Target { get { return target; } }
        /// <summary>
        /// TargetUpdated runs only when the target actually changes.
        /// </summary>
        public void SetTarget(TTarget target) {
            if (this.target != target) {
                this.target = target;
                TargetUpdated(target);
            }
        }

        protected virtual void TargetUpdated(TTarget target) { }

        protected virtual void VibrateInternal(float left, float right) { }
    }
}
