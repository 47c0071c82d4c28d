#region Using Directives
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Simian.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Brimstone.Hud;
using Simian;
#endregion

namespace Brimstone.Gameplay
{
    /// <summary>
    /// An entity that represents a single player.
    /// </summary>
    public class PlayerEntity : EntityBase, IPlayerEntity
    {
        // Variables
        private string _displayName = string.Empty;
        private uint _currentEXP;
        private ushort _lastCurrentLife;
        private double _nextSaveTime;
        private double _nextThinkTime;
        private bool _hasUpdatedBefore = false;
        private bool _statisticsMessageRequired;
        private bool _offerControls;
        private bool _finalVideoPlayed = false;
        private byte _appearanceID;
        private Vector2 _lastSetDirection = new Vector2(0, 1);
        private bool _renderMap;
        private bool _castButtonReleasedSinceMenu = true;
        private bool _projectileButtonReleasedSinceMenu = true;
        private bool _attackButtonReleasedSinceMenu = true;
        private bool _firstGame = true;
        private LocalNetworkGamer _localGamer;
        private IHud _hud;
        private byte _version;
        private Texture2D _hudTexture;
        private Texture2D _borderTexture;
        private AnimatedSprite _levelUpSprite;
        private IEntity _thinkFindTargetEntityResult;
        private Func<IEntity, bool> _thinkFindTargetEntityFilter;
        private int _thinkFindTargetEntityRange;
        private int _thinkFindTargetEntityPriority;
        private Action<IEntity> _thinkFindTargetEntityCallback;
        private Func<IEntity, bool> _targetFilterCallback;
        private float _currentDamageAlpha = 0f;
        private float _targetDamageAlpha = 0f;
        private uint _lastLevel;
        private bool _popupShownSinceDeath;
        private string[] _trialMessageOutput;
        private Vector2[] _trialMessagePositions;
        private float _trialMsgAlpha;
        private Vector2 _trialMessageButtonHintPosition = new Vector2(-1000, -1000);
        private Vector2 _mapOffset = Vector2.Zero;

        readonly float _leftStickDeadZone = 0.15f;
        readonly double _thinkIntervalInSeconds = 0.1;
        readonly double _saveInterval = 120;

        /// <summary>
        /// Gets a value used to publicly describe the currently hovered entity.
        /// </summary>
        public override string UseContextTip
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets a type value indicating the type of entity behaviour to use.
        /// </summary>
        public override EntityTypeKey EntityType
        {
            get
            {
                return EntityTypeKey.Player;
            }
        }

        /// <summary>
        /// Gets a boolean value representing the connection state to the associated gamer.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return AssociatedGamer != null && !AssociatedGamer.HasLeftSession;
            }
        }

        /// <summary>
        /// Gets a boolean value representing the local state of the associated gamer.
        /// </summary>
        public bool IsLocal
        {
            get
            {
                // A player with no gamer counts as local.
                return AssociatedGamer == null || AssociatedGamer.IsLocal;
            }
        }

        /// <summary>
        /// Gets a value indicating if the player is currently saving data to disk.
        /// </summary>
        public bool IsSaving
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the Xbox Live gamer associated with this player, if any.
        /// </summary>
        public NetworkGamer AssociatedGamer
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating if the entity is a creature.
        /// </summary>
        public override bool IsCreature
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating if the entity is an object.
        /// </summary>
        public override bool IsObject
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the display name for the entity.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                if (string.IsNullOrEmpty(_displayName))
                {
                    // The name is cached only once a gamer is known; without a gamer the plain
                    // name is returned and nothing is stored.
                    if (AssociatedGamer != null)
                    {
                        _displayName = Name + " (" + AssociatedGamer.Gamertag + ")";
                    }
                    else
                    {
                        return Name;
                    }
                }
                return _displayName;
            }
        }

        /// <summary>
        /// The player's current experience points.
        /// </summary>
        public uint CurrentEXP
        {
            get
            {
                return _currentEXP;
            }
            private set
            {
                // if we're in trial mode, only play up to level 5
                if (Guide.IsTrialMode && Level >= 5)
                {
                    return;
                }

                _currentEXP = value;
                // Only one level is gained per assignment, and the surplus carries over. With a
                // target of 100, holding 90 and gaining 30 gives 120, then 20 after the level-up.
                if (_currentEXP >= TargetEXP)
                {
                    // level up
                    _currentEXP -= TargetEXP;

                    // heal all after level up
                    CurrentLife = GetStatisticTotal(Statistic.MaxLife);

                    Level++;
                    _statisticsMessageRequired = true;

                    TriggerSound("levelup");

                    // if we have reached the trial level, show the message
                    if (Guide.IsTrialMode && Level >= 5)
                    {
                        _hud.ShowMessage(
                           "You have reached the level cap for this trial.\n\nUnlock the full game now to continue gaining\nexperience, play over Xbox LIVE and unlock all floors of the dungeon!", null, null, MessageType.UnlockContinue);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the experience points required to reach the next level.
        /// </summary>
        public uint TargetEXP
        {
            get
            {
                return BrimstoneGameRules.CalculateTargetExperience(this.Level + 1);
            }
        }

        /// <summary>
        /// Gets a value indicating how many points the player can distribute to their primary statistics.
        /// </summary>
        public int UnallocatedAbilityPoints
        {
            get
            {
                // Each player gets 20 points at level 1 plus 5 for every level after it, minus
                // what the four base scores already hold. The constructor's 5/5/5/5 at level 1
                // gives 20 - 20 = 0, and at level 3 gives 30 - 20 = 10.
                return (((Level - 1) * 5) + 20) - (GetStatisticBase(Statistic.Strength) + GetStatisticBase(Statistic.Dexterity) + GetStatisticBase(Statistic.Magic) + GetStatisticBase(Statistic.Toughness));
            }
        }

        /// <summary>
        /// Gets the maximum number of items the player can own.
        /// </summary>
        public int MaxOwnedItems
        {
            get
            {
                return 52;
            }
        }

        /// <summary>
        /// Gets a value indicating that the player's inventory is full.
        /// </summary>
        public bool InventoryIsFull
        {
            get
            {
                return OwnedItems.Count() >= MaxOwnedItems;
            }
        }

        /// <summary>
        /// Gets an array of the items currently equipped to the player.
        /// </summary>
        public IItem[] EquippedItems
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a list of the items the player currently owns.
        /// </summary>
        public List<IItem> OwnedItems
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the number of gold pieces the player currently owns.
        /// </summary>
        public int Gold
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the PlayerEntity class.
        /// </summary>
        public PlayerEntity(string name, byte appearance)
        {
            Name = name;
            _appearanceID = appearance;

            OwnedItems = new List<IItem>(MaxOwnedItems);

            Gold = 100;

            // create equipped array and add list
            EquippedItems = new IItem[(int)ItemType.MAXVALUE];

            // set default stat scores
            this.SetStatisticBase(Statistic.Strength, 5);
            this.SetStatisticBase(Statistic.Toughness, 5);
            this.SetStatisticBase(Statistic.Magic, 5);
            this.SetStatisticBase(Statistic.Dexterity, 5);

            _hud = new GameplayHud(this, GameLogic.SingletonReference);
            _hudTexture = BrimstoneGame.SingletonReference.Content.Load<Texture2D>("hudset");
            _borderTexture = BrimstoneGame.SingletonReference.Content.Load<Texture2D>("damageborder");
            
            _version = 4;
        }

        /// <summary>
        /// Initializes a new instance of the PlayerEntity class.
        /// </summary>
        public PlayerEntity(NetworkGamer gamer)
        {
            ConfigureAndRegister(gamer);
        }

        /// <summary>
        /// Configures the player instance.
        /// </summary>
        /// <param name="gamer">The Xbox Live gamer to associate with this player.</param>
        public void ConfigureAndRegister(NetworkGamer gamer)
        {
            // set the associated gamer information
            AssociatedGamer = gamer;

            // set the ID based on the index on the gamer
            if (gamer.IsLocal)
            {
                _localGamer = (LocalNetworkGamer)gamer;
            }
            // Gamer Ids count up from 0, so players take the top IDs of the direct access array:
            // Id 0 gives 65534, Id 3 gives 65531.
            ID = (ushort)(ushort.MaxValue - AssociatedGamer.Id - 1);
            // The entity registers itself here, so ID must be set first; a second call with
            // another gamer takes a second slot.
            GameLogic.SingletonReference.EntityManager.EntityDirectAccessArray[ID] = this;

            // player info
            Position = Vector2.Zero;
            AreaID = null;
            BoundsSize = new Point(32, 32);

            SetStatisticBase(Statistic.MoveSpeed, 170);
            SetStatisticBase(Statistic.AttackSpeed, 110);
            SetStatisticBase(Statistic.CastSpeed, 70);
            SetStatisticBase(Statistic.RangedSpeed, 140);
            
            // Each appearance owns a 10-column block of the sheet: _appearanceID 2 starts at
            // column 20. Dying plays nine frames of row 3, and Dead holds that row's tenth
            // frame.
            SetAnimationArea((int)EntityAnimationKeys.Stand, new Rectangle(_appearanceID * 10 + 0, 0, 1, 1));
            SetAnimationArea((int)EntityAnimationKeys.Walk, new Rectangle(_appearanceID * 10 + 0, 0, 10, 1));
            SetAnimationArea((int)EntityAnimationKeys.Attack, new Rectangle(_appearanceID * 10 + 0, 1, 10, 1));
            SetAnimationArea((int)EntityAnimationKeys.Cast, new Rectangle(_appearanceID * 10 + 0, 2, 10, 1));
            SetAnimationArea((int)EntityAnimationKeys.Dying, new Rectangle(_appearanceID * 10 + 0, 3, 9, 1));
            SetAnimationArea((int)EntityAnimationKeys.Dead, new Rectangle(_appearanceID * 10 + 9, 3, 1, 1));
            SetAnimationArea((int)EntityAnimationKeys.Flinch, new Rectangle(_appearanceID * 10 + 0, 3, 1, 1));

            _targetFilterCallback = FindEntityOfAnyType;
            _thinkFindTargetEntityCallback = CompareTargets;
            _levelUpSprite = new AnimatedSprite(BrimstoneGame.SingletonReference.Content.Load<Texture2D>("effectset"), new Point(96, 96));
            _levelUpSprite.SetAnimationArea(0, new Rectangle(0, 4, 8, 1));
            // Slot 1 points off the sheet at (-1, -1) and acts as the hidden state. The aura
            // returns to it when the level-up animation ends, and it starts there.
            _levelUpSprite.SetAnimationArea(1, new Rectangle(-1, -1, 1, 1));
            _levelUpSprite.AnimationFinished += (s, e) => { _levelUpSprite.SetAnimation(1, 1, AnimationType.None); };
            _levelUpSprite.SetAnimation(1, 1, AnimationType.None);
        }

        /// <summary>
        /// Called when the entity's statistics have changed.
        /// </summary>
        protected override void OnStatisticsChanged()
        {
            // Only local players flag a statistics packet; remote copies receive theirs.
            if (this.IsLocal)
            {
                _statisticsMessageRequired = true;
            }
            base.OnStatisticsChanged();
        }

        /// <summary>
        /// Called when the entity has taken damage.
        /// </summary>
        /// <param name="damage">The damage amount taken.</param>
        protected override void OnDamageTaken(ushort damage)
        {
            float precentLife = CurrentLifeAsPercentage;
            // Damage of 2 or less plays no sound unless it kills.
            if (damage > 2 || CurrentLife <= 0)
            {
                if (_appearanceID == 2)
                {
                    if (precentLife > 0.45f)
                    {
                        TriggerSound("playertakedamagefshort");
                    }
                    else
                    {
                        TriggerSound("playertakedamagef");
                    }
                }
                else
                {
                    if (precentLife > 0.55f)
                    {
                        TriggerSound("playerTakeDamage1");
                    }
                    else if (precentLife > 0.3f)
                    {
                        TriggerSound("playerTakeDamage2");
                    }
                    else
                    {
                        TriggerSound("playerTakeDamage3");
                    }
                }
            }

            // do a screen flash
            if (precentLife <= 0.3f)
            {
                _targetDamageAlpha = 0.4f;
            }

            if (IsLocal)
            {
                // add vibration
                float precentTaken = MathHelper.Clamp((1.0f - CurrentLifeAsPercentage) - 0.4f, 0, 0.6f);
                if (precentTaken > 0)
                {
                    // calculate no. of seconds vibration
                    float timeSpan = 0.6f / precentTaken;
                    if (timeSpan > 0)
                    {
                        GamePadHelper.SetVibration(BrimstoneGame.SingletonReference.ActivePlayer, 0.2f, timeSpan, timeSpan);
                    }
                }

                // if we're dead
                if (IsDead)
                {
                    // remove all cursed items
                    DequipAllCursedItems();
                    
                    // lose a % of gold
                    this.TakeGold((int)(Gold * 0.1f));
                }
            }

            base.OnDamageTaken(damage);
        }

        /// <summary>
        /// Gain experience points towards the next level.
        /// </summary>
        /// <param name="experienceGain">The amount of experience to gain.</param>
        public void GainEXP(uint experienceGain)
        {
            CurrentEXP += experienceGain;
        }

        /// <summary>
        /// Initializes this entity.
        /// </summary>
        public override void Initialize()
        {
            _lastCurrentLife = CurrentLife;

            if (IsLocal)
            {
                if (_firstGame)
                {
                    // get starting loot
                    OwnedItems = GameLogic.SingletonReference.ItemManager.CreateStartLoot();
                    _firstGame = false;
                    foreach (IItem i in OwnedItems)
                    {
                        EquipItem(i);
                    }
                    _offerControls = true;
                }
                else
                {
                    foreach (IItem i in OwnedItems)
                    {
                        i.Initialize();
                    }
                }
                
                // Effects are applied before life is set, so the new max life includes equipment.
                RecalculateEffects();
                CurrentLife = GetStatisticTotal(Statistic.MaxLife);
                _hud.ShowPanel(new GameplayHudFootagePanel(_hud, "intro", AudioClip.Intro));
            }

            base.Initialize();
        }

        /// <summary>
        /// Determines if the component needs to perform additional logic calculations.
        /// </summary>
        /// <param name="time">The timeframe in which to think.</param>
        /// <returns>A boolean value representing if the thinking process should continue for this entity.</returns>
        public override bool RequiresThink(GameTime time)
        {
            // players will handle their own input
            return false;
        }

        /// <summary>
        /// Calculates the component's new values.
        /// </summary>
        /// <param name="time">The timeframe in which to update.</param>
        public override void Think(GameTime time)
        {
            base.Think(time);
            
            // if there the component it isn't coupled to an area, exit now
            if (!AreaID.HasValue)
            {
                return;
            }

            // if there the component it isn't coupled to an area, exit now
            if (GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[AreaID.Value] == null)
            {
                return;
            }

            // A _lastLevel of 0 means Think has not run yet, so loading a character does not play
            // the aura or a notification.
            if (Level != _lastLevel && _lastLevel != 0)
            {
                _levelUpSprite.SetAnimation(0, 15, AnimationType.Once);
                if (!IsLocal)
                {
                    GameLogic.SingletonReference.ShowNotification(string.Format("{0} gained a level!", Name));
                }
            }
            _lastLevel = Level;

            // handle local gamer's input
            if (_localGamer != null && _localGamer.IsLocal)
            {
                // easter egg
                if (TargetEntity != null && TargetEntity.EntityType == EntityTypeKey.Devout)
                {
                    GameLogic.SingletonReference.Variables.DevoutEncountered = true;
                }

                // see if we can allow the random item gen for traders
                if (AreaID != null && AreaID > 0)
                {
                    GameLogic.SingletonReference.Variables.AllowTraderLootGen = true;
                }
                // The game pauses whenever any HUD panel is open.
                GameLogic.SingletonReference.IsPaused = _hud.PanelsAreVisible;

                // make sure player stays still when hud is visible
                if (_hud.PanelsAreVisible && TargetPosition != this.Position)
                {
                    ThinkSetTargetPosition(this.Position);
                }
                if (!_hud.MessageIsVisible && !(_hud.ActivePanel is GameplayHudStartPanel) && !(_hud.ActivePanel is GameplayHudFootagePanel))
                {
                    if ((Guide.IsVisible) || (GamePadHelper.Pressed(_localGamer.SignedInGamer.PlayerIndex, Buttons.Start)))
                    {
                        _hud.ShowPanel(new GameplayHudStartPanel(_hud));
                        // Returning skips the rest of this frame, including the network updates
                        // below, so the start panel opens before any other input is read.
                        return;
                    }
                }

                // this is what happens when the player is about to hand in koroz
                if (!_hud.PanelsAreVisible && !_finalVideoPlayed && GameLogic.SingletonReference.Variables.KorozQuestStatus == QuestStatus.PendingHandIn)
                {
                    if (AreaID != null && AreaID > 0)
                    {
                        ThinkAreaTransition(0, Vector2.Zero);
                    }

                    _hud.ShowPanel(new GameplayHudFootagePanel(_hud, "outro", AudioClip.Outro));
                    _finalVideoPlayed = true;
                }

                // While a panel is open, the cast and attack buttons are marked unreleased. An
                // action then needs a fresh press after the panel closes, so the button that
                // closed the menu does not also trigger it.
                if (_hud.PanelsAreVisible)
                {
                    _castButtonReleasedSinceMenu = false;
                    _attackButtonReleasedSinceMenu = false;
                    // hud must be ok'd first
                    _hud.Update(time);
                }
                else
                {
                    if (!GamePadHelper.CurrentState(BrimstoneGame.SingletonReference.ActivePlayer).IsConnected)
                    {
                        _hud.ShowMessage("The controller has been disconnected.\nPlease reconnect the controller to continue.", null, null, MessageType.Ok);
                    }

                    // prompt regarding the controls for first time play
                    else if (_offerControls)
                    {
                        _offerControls = false;
                        _hud.ShowMessage("As this is your first time playing, would you like to view the controls?\n(This can be viewed at any time during play by pressing startand visiting \"Help\")", new Action(() => {_hud.ShowPanel(new GameplayHudHelpPanel(_hud));}), null, MessageType.YesNo);
                    }
                    else 
                    {
                        // first let's determine if we're dead
                        if (IsDead)
                        {
                            // The Dead animation is the final death frame. The prompt opens once by itself
                            // after death, then again only when a face, shoulder or Start button
                            // is pressed.
                            if (CurrentAnimation == (int)EntityAnimationKeys.Dead && (!_popupShownSinceDeath ||
                                GamePadHelper.Pressed(BrimstoneGame.SingletonReference.ActivePlayer, Buttons.A) ||
                                GamePadHelper.Pressed(BrimstoneGame.SingletonReference.ActivePlayer, Buttons.B) ||
                                GamePadHelper.Pressed(BrimstoneGame.SingletonReference.ActivePlayer, Buttons.X) ||
                                GamePadHelper.Pressed(BrimstoneGame.SingletonReference.ActivePlayer, Buttons.Y) ||
                                GamePadHelper.Pressed(BrimstoneGame.SingletonReference.ActivePlayer, Buttons.LeftShoulder) ||
                                GamePadHelper.Pressed(BrimstoneGame.SingletonReference.ActivePlayer, Buttons.RightShoulder) ||
                                GamePadHelper.Pressed(BrimstoneGame.SingletonReference.ActivePlayer, Buttons.Start)))
                            {
                                _popupShownSinceDeath = true;
                                _hud.ShowMessage("You are dead.\nReturn to life at the dungeon entrance?", Respawn, null, MessageType.YesNo);
                            }
                        }
                        else
                        {
                            _popupShownSinceDeath = false;
                            ThinkReactToButtonInput(time);

                            // Movement is sampled every _thinkIntervalInSeconds (0.1 s), not every
                            // frame. Button input above is still read every frame.
                            if (time.TotalGameTime.TotalSeconds > _nextThinkTime)
                            {
                                // we don't allow the player to interrupt 'critical' actions, like
                                // attack and cast animations. they must complete before we continue
                                if (!IsPerformingCriticalAction)
                                {
                                    ThinkReactToMovementInput(time);
                                }

                                // set next think time
                                _nextThinkTime = time.TotalGameTime.TotalSeconds + _thinkIntervalInSeconds;
                            }
                        }

                        // check for autosave
                        if (time.TotalGameTime.TotalSeconds > _nextSaveTime)
                        {
                            // The first time a save falls due, only the flag is set. _nextSaveTime
                            // is still 0, so the next frame saves, and saves then repeat every 120
                            // s.
                            if (_hasUpdatedBefore)
                            {
                                IsSaving = true;
                                BrimstoneGame.SingletonReference.SaveCharacterData(true);
                                _nextSaveTime = time.TotalGameTime.TotalSeconds + _saveInterval;
                            }
                            else
                            {
                                _hasUpdatedBefore = true;
                            }
                        }
                    }
                }

                // submit update notifications
                if (_statisticsMessageRequired)
                {
                    SendPacket(NetworkDataType.EntityStatistics, true);
                    _statisticsMessageRequired = false;
                }

                if (_lastCurrentLife != CurrentLife)
                {
                    SendPacket(NetworkDataType.EntityCurrentLife, true);
                    _lastCurrentLife = CurrentLife;
                }
            }
        }

        /// <summary>
        /// Respawns the player at the dungeon entrance after he has died.
        /// </summary>
        private void Respawn()
        {
            // Cursed items come off first, because that recalculates effects and so MaxLife is
            // correct before life is refilled.
            DequipAllCursedItems();
            SetStatisticEffect(Statistic.Frozen, 0);
            SetStatisticEffect(Statistic.Poisoned, 0);
            CurrentLife = GetStatisticTotal(Statistic.MaxLife);
            SetAnimation((int)EntityAnimationKeys.Stand, 1, AnimationType.LoopOneWay);
            SetAction(null, false);
            // Respawning always returns the player to area 0 at the origin.
            ThinkAreaTransition(0, Vector2.Zero);
        }

        /// <summary>
        /// Triggers the sound associated with the specified entity sound.
        /// </summary>
        /// <param name="soundKey">The entity sound to trigger.</param>
        public override void TriggerSound(GameEntitySounds soundKey)
        {
            base.TriggerSound(soundKey);

            // trigger local sound effect
            switch (soundKey)
            {
                case GameEntitySounds.Attack:
                    TriggerSound("swordswing");
                    break;
                case GameEntitySounds.FreezeHit:
                    TriggerSound("freezehit");
                    break;
                case GameEntitySounds.HealHit:
                    TriggerSound("healhit");
                    break;
                case GameEntitySounds.MagicHit:
                    TriggerSound("swordhit");
                    break;
                case GameEntitySounds.AttackHit:
                    TriggerSound("swordhit");
                    break;
                case GameEntitySounds.Footstep:
                    TriggerSound("playerfootstep");
                    break;
                case GameEntitySounds.ProjectileCast:
                    TriggerSound("playerdart");
                    break;
                case GameEntitySounds.MagicCast:
                    TriggerSound("playercast");
                    break;
            }
        }

        /// <summary>
        /// Calculates the component's reactions to button presses.
        /// </summary>
        /// <param name="time">The timeframe in which to update.</param>
        private void ThinkReactToButtonInput(GameTime time)
        {
            // if there the component it isn't coupled to an area, exit now
            if (_localGamer == null || GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[AreaID.Value] == null)
            {
                return;
            }

            // make sure there are no outstanding button presses for casting
            if (GamePadHelper.CurrentState(_localGamer.SignedInGamer.PlayerIndex).IsButtonUp(Buttons.RightTrigger))
            {
                _projectileButtonReleasedSinceMenu = true;
            }
            if (GamePadHelper.CurrentState(_localGamer.SignedInGamer.PlayerIndex).Buttons.B == ButtonState.Released)
            {
                _castButtonReleasedSinceMenu = true;
            }
            if (GamePadHelper.CurrentState(_localGamer.SignedInGamer.PlayerIndex).Buttons.X == ButtonState.Released)
            {
                _attackButtonReleasedSinceMenu = true;
            }

            // toggle the map and scroll it with the d-pad
            if (GamePadHelper.Pressed(_localGamer.SignedInGamer.PlayerIndex, Buttons.Back))
            {
                _renderMap = !_renderMap;
                _mapOffset = Vector2.Zero;
            }
            // The map scrolls 1000 px per second, or twice that with the left trigger held past
            // 0.3; Back resets the offset each time the map is toggled.
            float scrollDistance = 1000f * (float)time.ElapsedGameTime.TotalSeconds;
            if (GamePadHelper.CurrentState(_localGamer.SignedInGamer.PlayerIndex).Triggers.Left > 0.3f)
            {
                scrollDistance *= 2.0f;
            }
            if (GamePadHelper.CurrentState(_localGamer.SignedInGamer.PlayerIndex).DPad.Up == ButtonState.Pressed)
            {
                _mapOffset.Y += scrollDistance;
            }
            if (GamePadHelper.CurrentState(_localGamer.SignedInGamer.PlayerIndex).DPad.Down == ButtonState.Pressed)
            {
                _mapOffset.Y -= scrollDistance;
            }
            if (GamePadHelper.CurrentState(_localGamer.SignedInGamer.PlayerIndex).DPad.Left == ButtonState.Pressed)
            {
                _mapOffset.X += scrollDistance;
            }
            if (GamePadHelper.CurrentState(_localGamer.SignedInGamer.PlayerIndex).DPad.Right == ButtonState.Pressed)
            {
                _mapOffset.X -= scrollDistance;
            }

            if (GamePadHelper.Pressed(_localGamer.SignedInGamer.PlayerIndex, Buttons.LeftShoulder))
            {
                // check for inventory view
                _hud.ShowPanel(new GameplayHudInventoryPanel(_hud, this));
            }
            if (GamePadHelper.Pressed(_localGamer.SignedInGamer.PlayerIndex, Buttons.RightShoulder))
            {
                // show character screen
                _hud.ShowPanel(new GameplayHudCharacterPanel(_hud, this));
            }

            // use healing item
            if (GamePadHelper.Pressed(_localGamer.SignedInGamer.PlayerIndex, Buttons.Y))
            {
                UseBestHealing();
            }

            // check for interaction
            if (GamePadHelper.Pressed(_localGamer.SignedInGamer.PlayerIndex, Buttons.A))
            {
                // A hover target without a use tip is replaced by the nearest usable entity before
                // Use is called.
                if (TargetEntity == null || string.IsNullOrEmpty(TargetEntity.UseContextTip))
                {
                    TargetEntity = ThinkFindTargetEntity(delegate(IEntity x) { return !string.IsNullOrEmpty(x.UseContextTip); });
                }

                if (TargetEntity != null)
                {
                    EntityUseResponse response = TargetEntity.Use(this);
                    switch (response)
                    {
                        case EntityUseResponse.Conversation:
                            _hud.ShowPanel(new GameplayHudConversationPanel(_hud, this, TargetEntity.DisplayName, ((IConversational)TargetEntity).ConversationOptions), true); 
                            break;
                        case EntityUseResponse.AccessInventory:
                            _hud.ShowPanel(new GameplayHudLootPanel(_hud, this)); 
                            break;
                        case EntityUseResponse.Trade:
                            _hud.ShowPanel(new GameplayHudTraderPanel(_hud, this)); 
                            break;
                        case EntityUseResponse.AreaTransition:
                            // advance to the next area
                            IAreaTransition transition = (IAreaTransition)TargetEntity;

                            // if the target place exceeds the depth restrictions for the trial
                            if (Guide.IsTrialMode && transition.TargetAreaID >= 3)
                            {
                                _hud.ShowMessage(
                                    "You have reached the maximum depth for this trial.\n\nUnlock the full game now to continue gaining\nexperience, play over Xbox LIVE and unlock all floors of the dungeon!", null, null, MessageType.UnlockContinue);
                            }

                            // if the player is about to hand in koroz
                            else if ((GameLogic.SingletonReference.Variables.KorozQuestStatus == QuestStatus.PendingHandIn || GameLogic.SingletonReference.Variables.KorozQuestStatus == QuestStatus.Complete) && AreaID != null && AreaID == 0)
                            {
                                _hud.ShowMessage(
                                    "Koroz has been defeated and his remaining minions have fled.\nThere is no need to return to the depths.", null, null, MessageType.Ok);
                            }
                            else
                            {
                                ThinkAreaTransition(transition.TargetAreaID, transition.TargetAreaPosition);
                            }
                            break;
                        case EntityUseResponse.UnaccountedWarrior:
                            if (GameLogic.SingletonReference.Variables.GraveHourQuestStatus == QuestStatus.Started)
                            {
                                _hud.ShowMessage("He is dead.\nYou take a trinket from his corpse as proof of this tragedy.", null, null, MessageType.Ok);
                                GameLogic.SingletonReference.Variables.GraveHourQuestStatus = QuestStatus.PendingHandIn;
                            }
                            break;
                    }
                }
            }

            // we don't allow the player to interrupt 'critical' actions, like
            // attack and cast animations. they must complete before we continue
            if (!IsPerformingCriticalAction)
            {
                // check for casting or attacking buttons first, then movement input
                if (_projectileButtonReleasedSinceMenu && GamePadHelper.CurrentState(_localGamer.SignedInGamer.PlayerIndex).IsButtonDown(Buttons.RightTrigger))
                {
                    // ranged attack
                    if (AreaID == 0)
                    {
                        // fail if there is no area
                        GameLogic.SingletonReference.ShowNotification("You can't do that here!");
                        _projectileButtonReleasedSinceMenu = false;
                        return;
                    }

                    if (this.Position != this.TargetPosition)
                    {
                        ThinkSetTargetPosition(this.Position);
                    }

                    // check the cast direction
                    Vector2 castDirection = GamePadHelper.CurrentState(_localGamer.SignedInGamer.PlayerIndex).ThumbSticks.Left * new Vector2(1, -1);
                    // Inside the dead zone the player keeps the last facing, so the projectile
                    // goes along _lastSetDirection.
                    if (castDirection.LengthSquared() > Math.Pow(_leftStickDeadZone, 2))
                    {
                        ThinkFaceInDirection(castDirection);
                    }
                    ThinkProjectile(time, ProjectileType.Player, _lastSetDirection);
                }
                else if (_castButtonReleasedSinceMenu && GamePadHelper.CurrentState(_localGamer.SignedInGamer.PlayerIndex).Buttons.B == ButtonState.Pressed)
                {
                    // cast spell
                    if (AreaID == 0)
                    {
                        // fail if there is no area
                        GameLogic.SingletonReference.ShowNotification("You can't do that here!");
                        _castButtonReleasedSinceMenu = false;
                        return;
                    }

                    if (this.Position != this.TargetPosition)
                    {
                        ThinkSetTargetPosition(this.Position);
                    }

                    // check the cast direction
                    Vector2 castDirection = GamePadHelper.CurrentState(_localGamer.SignedInGamer.PlayerIndex).ThumbSticks.Left * new Vector2(1, -1);
                    if (castDirection.LengthSquared() > Math.Pow(_leftStickDeadZone, 2))
                    {
                        ThinkFaceInDirection(castDirection);
                    }
                    ThinkCast(time, _lastSetDirection);
                }
                else if (_attackButtonReleasedSinceMenu && GamePadHelper.CurrentState(_localGamer.SignedInGamer.PlayerIndex).Buttons.X == ButtonState.Pressed)
                {
                    // attack target
                    if (AreaID.Value == 0)
                    {
                        // fail if there is no area
                        GameLogic.SingletonReference.ShowNotification("You can't do that here!");
                        _attackButtonReleasedSinceMenu = false;
                        return;
                    }

                    if (this.Position != this.TargetPosition)
                    {
                        ThinkSetTargetPosition(this.Position);
                    }

                    // check the cast direction
                    Vector2 castDirection = GamePadHelper.CurrentState(_localGamer.SignedInGamer.PlayerIndex).ThumbSticks.Left * new Vector2(1, -1);
                    if (castDirection.LengthSquared() > Math.Pow(_leftStickDeadZone, 2))
                    {
                        ThinkFaceInDirection(castDirection);
                    }

                    // Attacks pick a new target each time, and only among living creatures,
                    // whatever the hover target was.
                    TargetEntity = ThinkFindTargetEntity(x => !x.IsDead && x.IsCreature);

                    ThinkAttackTarget(time);
                }
            }
        }

        /// <summary>
        /// Tries to face the player in the specified direction.
        /// </summary>
        /// <param name="direction">The direction in which to face.</param>
        private void ThinkFaceInDirection(Vector2 direction)
        {
            // A zero vector normalizes to NaN, and the check below then leaves facing unchanged.
            if (direction.LengthSquared() != 1)
            {
                direction.Normalize();
            }

            if (float.IsNaN(direction.X) || float.IsNaN(direction.Y))
            {
                return;
            }

            // record this for when calculating targetentities irrespective of facing
            // for more generous hit detection
            _lastSetDirection = direction;

            // Adding 90° makes upward (0, -1) a rotation of 0: Atan2 gives -90°, and +90° brings
            // it to 0.
            TargetRotation = (float)Math.Atan2(direction.Y, direction.X) + MathHelper.ToRadians(90);
        }

        /// <summary>
        /// Attempts to find the nearest creature that can be attacked by this player.
        /// </summary>
        /// <returns>An entity representing a target.</returns>
        private IEntity ThinkFindTargetEntity(Func<IEntity, bool> filter)
        {
            // store variables
            _thinkFindTargetEntityFilter = filter;

            // clear result
            _thinkFindTargetEntityResult = null;

            // 2 tiles either side at most
            _thinkFindTargetEntityRange = 40;

            // default priority is the value for having no target
            _thinkFindTargetEntityPriority = GetPriorityValue(null, Vector2.Zero);

            // normalize for later operations
            _lastSetDirection.Normalize();

            // run for each entity
            GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[AreaID.Value].ForEachLocalEntity(this, _thinkFindTargetEntityCallback);

            // return the assembled entity
            return _thinkFindTargetEntityResult;
        }

        /// <summary>
        /// Compares the enemy to the target candidate.
        /// </summary>
        /// <param name="potentialTarget">The entity with which to make the comparison.</param>
        private void CompareTargets(IEntity potentialTarget)
        {
            // get the 'centre' we base off
            Vector2 centre = this.Position + (_lastSetDirection * this.BoundsSize.X);

            // establish if we the type is enemy and runs the filter
            if (_thinkFindTargetEntityFilter != null && _thinkFindTargetEntityFilter(potentialTarget))
            {
                // establis priority
                float distanceSquared = (potentialTarget.Position - centre).LengthSquared();
                // The inverse distance term is truncated to an integer. It adds 1 only when the
                // squared distance is 1 or less, and 0 beyond that, so ties are usually kept by
                // whichever entity was visited first.
                int priority = GetPriorityValue(potentialTarget, centre) + (Int32)(1f / distanceSquared);

                // if the entity is in range
                if (distanceSquared <= Math.Pow(_thinkFindTargetEntityRange, 2))
                {
                    if (priority > _thinkFindTargetEntityPriority)
                    {
                        // this is the highest priority so far, so let's use it
                        _thinkFindTargetEntityResult = potentialTarget;
                        _thinkFindTargetEntityPriority = priority;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the priority value for the specified entity.
        /// </summary>
        /// <param name="checkEntity">The entity with which to use for priority measurement.</param>
        /// <param name="checkOrigin">The theoretical origin of the entity, based on the direction the player is facing.</param>
        /// <returns>An integer presenting the priority value based on the specified origin.</returns>
        private int GetPriorityValue(IEntity checkEntity, Vector2 checkOrigin)
        {
            if (checkEntity == null)
            {
                return -100;
            }

            // retrieve raw priority
            int priority = 0;

            // living creatures
            if (checkEntity.IsCreature && !checkEntity.IsDead)
            {
                // A living creature scores 50 and a door 30. Any other entity scores 0, but can
                // still win over having no target.
                priority += 50;
            }

            // doors
            if (checkEntity.EntityType == EntityTypeKey.Door)
            {
                priority += 30;
            }

            return priority;
        }

        /// <summary>
        /// Calculates the component's reactions to movement input.
        /// </summary>
        /// <param name="time">The timeframe in which to update.</param>
        private void ThinkReactToMovementInput(GameTime time)
        {
            // if there is no local gamer, exit now
            if (_localGamer == null)
            {
                return;
            }

            // check directional input
            Vector2 direction = GamePadHelper.CurrentState(_localGamer.SignedInGamer.PlayerIndex).ThumbSticks.Left * new Vector2(1, -1);
            if (direction.LengthSquared() > _leftStickDeadZone * _leftStickDeadZone)
            {
                // face the player in the desired direction
                ThinkFaceInDirection(direction);

                // move in the desired direction (convert per second to the interval for now)
                int displacement = (int)(GetStatisticTotal(Statistic.MoveSpeed) * _thinkIntervalInSeconds * 6);
                if (ThinkMoveInDirection(direction, displacement, _leftStickDeadZone) == TryMoveResult.Failure)
                {
                    // if the movement failed because of a closed door or blocked tile
                    // clear the target position
                    ThinkSetTargetPosition(this.Position);
                }
            }
            else
            {
                // cease walking
                if (this.TargetPosition != this.Position)
                {
                    ThinkSetTargetPosition(this.Position);
                }
            }
        }

        /// <summary>
        /// Executes the specific logic required if this enitity is used in some way.
        /// </summary>
        /// <param name="user">The entity using this one.</param>
        /// <returns>An enumerated value defining the intended response to this use.</returns>
        public override EntityUseResponse Use(IEntity user)
        {
            return EntityUseResponse.NoAction;
        }

        /// <summary>
        /// Renders the associated individual view of this player.
        /// </summary>
        /// <param name="time">The elapsed game time.</param>
        public void RenderAssociatedView(GameTime time)
        {
            // if there the component it isn't coupled to an area, exit now
            if (!IsLocal || AreaID == null)
            {
                return;
            }

            // attach the listener
            BrimstoneGame.SingletonReference.Audio.Listener.Position = new Vector3(Position, -100);

            // update offsets for any possible render calls
            BrimstoneGame.SingletonReference.Renderer.DefaultRenderOffset = (BrimstoneGame.SingletonReference.Renderer.ScreenDimensions * 0.5f) - Position;
            
            // prepare common area collections for rendering on each thread controlled
            GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[AreaID.Value].PrepareRender(time, this);
            if (_renderMap && !_hud.PanelsAreVisible)
            {
                GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[AreaID.Value].PrepareMap(time, Position + _mapOffset);
            }

            // update the target entity
            TargetEntity = ThinkFindTargetEntity(_targetFilterCallback);
            _hud.PrepareRender(time);

            // update offsets for any possible render calls
            BrimstoneGame.SingletonReference.Renderer.DefaultRenderOffset = (BrimstoneGame.SingletonReference.Renderer.ScreenDimensions * 0.5f) - Position;

            BrimstoneGame.SingletonReference.Renderer.GraphicsDevice.SetRenderTarget(null);
            BrimstoneGame.SingletonReference.Renderer.Clear(Color.Black);

            // action the local area render
            GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[AreaID.Value].Render(time, this);

            if (_renderMap && !_hud.PanelsAreVisible)
            {
                GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[AreaID.Value].RenderMap(time, Position + _mapOffset);

                BrimstoneGame.SingletonReference.Renderer.BeginRender();

                Vector2 titlePos = new Vector2(
                    BrimstoneGame.SingletonReference.Renderer.TitleSafeArea.X,
                    BrimstoneGame.SingletonReference.Renderer.TitleSafeArea.Y);
                BrimstoneGame.SingletonReference.Renderer.RenderText(
                    "Difficulty:",
                    titlePos,
                    BrimstoneConstants.PanelBodyTitleTextColor,
                    Vector2.Zero);
                titlePos.Y += 32;
                BrimstoneGame.SingletonReference.Renderer.RenderText(
                    BrimstoneStrings.DifficultyTitles[BrimstoneGame.SingletonReference.Difficulty],
                    titlePos,
                    BrimstoneConstants.PanelBodyMainTextColor,
                    Vector2.Zero);

                titlePos.Y += 42;
                BrimstoneGame.SingletonReference.Renderer.RenderText(
                    "Players:",
                    titlePos,
                    BrimstoneConstants.PanelBodyTitleTextColor,
                    Vector2.Zero);
                titlePos.Y += 32;
                BrimstoneGame.SingletonReference.Renderer.RenderText(
                    GameLogic.SingletonReference.PlayerNames,
                    titlePos,
                    BrimstoneConstants.PanelBodyMainTextColor,
                    Vector2.Zero);

                BrimstoneGame.SingletonReference.Renderer.FinishRender();
            }

            // The border fades in at 4.2 per second up to the target, then the target resets and
            // it fades out at 1 per second. A target of 0.4 takes about 0.1 s to reach and 0.4 s
            // to clear.
            float fadeSpeed = 0;
            if (_currentDamageAlpha >= _targetDamageAlpha)
            {
                _targetDamageAlpha = 0;
                fadeSpeed = -1;
            }
            else
            {
                fadeSpeed = 4.2f;
            }

            _currentDamageAlpha += fadeSpeed * (float)time.ElapsedGameTime.TotalSeconds;
            _currentDamageAlpha = MathHelper.Clamp(_currentDamageAlpha, 0, 1);

            BrimstoneGame.SingletonReference.Renderer.BeginRender();
            if (_currentDamageAlpha > 0)
            {
                BrimstoneGame.SingletonReference.Renderer.RenderTextureAlphaBlend(
                    _borderTexture,
                    Vector2.Zero,
                    null,
                    new Color(0.6f * _currentDamageAlpha, 0.6f * _currentDamageAlpha, 0.6f * _currentDamageAlpha, _currentDamageAlpha),
                    0,
                    Vector2.Zero,
                    Vector2.One,
                    SpriteEffects.None,
                    Vector2.Zero);
            }
            BrimstoneGame.SingletonReference.Renderer.FinishRender();

            // render hud
            _hud.Render(time);

            // trial message for any players if we need it
            if (Guide.IsTrialMode && Level >= 5 && !_hud.PanelsAreVisible)
            {
                // setup
                if (_trialMessageOutput == null)
                {
                    _trialMessageOutput = "You're at the maximum level for the trial and are missing out on experience!\nPress    -   to unlock the full game now!".Split('\n');
                    _trialMessagePositions = new Vector2[_trialMessageOutput.Length];
                    Vector2 middle = new Vector2(
                        BrimstoneGame.SingletonReference.Renderer.CentreScreen.X,
                        BrimstoneGame.SingletonReference.Renderer.TitleSafeArea.Y + 110);
                    for (int i = 0; i < _trialMessageOutput.Length; i++)
                    {
                        Vector2 size = BrimstoneGame.SingletonReference.Renderer.DefaultFont.MeasureString(_trialMessageOutput[i]);
                        _trialMessagePositions[i] = new Vector2(middle.X - size.X / 2, middle.Y + size.Y * i);

                        // The '-' marks where the button icon goes. The hint sits after the text
                        // before it, at half the line height, and the '-' becomes a space.
                        if (_trialMessageOutput[i].Contains('-'))
                        {
                            _trialMessageButtonHintPosition = BrimstoneGame.SingletonReference.Renderer.DefaultFont.MeasureString(_trialMessageOutput[i].Split('-')[0]);
                            _trialMessageOutput[i] = _trialMessageOutput[i].Split('-')[0] + " " + _trialMessageOutput[i].Split('-')[1];
                            _trialMessageButtonHintPosition.Y /= 2;
                            _trialMessageButtonHintPosition += _trialMessagePositions[i];
                        }
                    }
                }

                // render
                _trialMsgAlpha = 1 - 0.8f * (float)Math.Sin(time.TotalGameTime.TotalSeconds * 5);
                Color c = new Color(_trialMsgAlpha, _trialMsgAlpha, _trialMsgAlpha, _trialMsgAlpha);
                BrimstoneGame.SingletonReference.Renderer.BeginRender();

                for (int i = 0; i < _trialMessageOutput.Length; i++)
                {
                    BrimstoneGame.SingletonReference.Renderer.RenderText(_trialMessageOutput[i], _trialMessagePositions[i], c);
                }

                BrimstoneGame.SingletonReference.Renderer.RenderTextureAlphaBlend(
                    _hudTexture,
                    _trialMessageButtonHintPosition,
                    new Rectangle(6 * 96, 0, 64, 64),
                    c,
                    0.0f,
                    new Vector2(32, 32),
                    BrimstoneConstants.PanelButtonScale,
                    SpriteEffects.None,
                    Vector2.Zero);

                BrimstoneGame.SingletonReference.Renderer.FinishRender();

            }
        }

        /// <summary>
        /// Filter check for any entity that can be used, or is alive.
        /// </summary>
        /// <param name="x">The potential target entity.</param>
        /// <returns>A boolean value indicating if the entity is valie.</returns>
        private bool FindEntityOfAnyType(IEntity x)
        {
            // exclude all dead entities that cannot be targeted
            // as the entity is dead, the use context tip will contain
            // text for dead bodies
            if (x.IsDead && string.IsNullOrEmpty(x.UseContextTip))
            {
                return false;
            }

            return GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[AreaID.Value].CheckLineOfSight(this, x);
        }

        /// <summary>
        /// Renders the component.
        /// </summary>
        /// <param name="time">The timeframe in which to render.</param>
        public override void Render(GameTime time, RenderPass renderPass)
        {
            base.Render(time, renderPass);

            // render the level up aura
            _levelUpSprite.Update(time);
            _levelUpSprite.Render(time, Position, new Vector2(48, 48), 0, Vector2.One, Color.White);
        }

        /// <summary>
        /// Flags all items owned by this player as identified.
        /// </summary>
        public void IdentifyAllItems()
        {
            foreach (IItem i in OwnedItems)
            {
                i.IsIdentified = true;
            }
        }

        /// <summary>
        /// Gives the player a new item.
        /// </summary>
        /// <param name="item">The item to give to the player.</param>
        public bool TryGiveItem(IItem item)
        {
            if (OwnedItems.Count < MaxOwnedItems)
            {
                OwnedItems.Add(item);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Takes an item from the player.
        /// </summary>
        /// <param name="item">The item to take from the player.</param>
        public void RemoveItem(IItem item)
        {
            // Equipped items are taken off before removal, so no slot keeps an item the player no
            // longer owns.
            if (item.UseType == ItemUseType.Equip)
            {
                DequipItem(item);
            }
            OwnedItems.Remove(item);
        }

        /// <summary>
        /// Takes gold pieces from the player.
        /// </summary>
        /// <param name="amount">The amount to take from the player.</param>
        /// <returns>A boolean value indicating if the amount could be taken.</returns>
        public bool TakeGold(Int32 amount)
        {
            // if the player does not have enough gold
            if (Gold < amount)
            {
                return false;
            }
            else
            {
                Gold -= amount;
                if (amount > 0)
                {
                    GameLogic.SingletonReference.ShowNotification(string.Format("You lose {0} Gold.", amount));
                }
                return true;
            }
        }

        /// <summary>
        /// Gives gold to the player.
        /// </summary>
        /// <param name="amount">The amount to give the player.</param>
        public void GiveGold(Int32 amount)
        {
            Gold += amount;
            // Zero or negative amounts change the gold without any notification.
            if (amount > 0)
            {
                GameLogic.SingletonReference.ShowNotification(string.Format("You gain {0} Gold.", amount));
            }
        }

        /// <summary>
        /// Gets the equip state of the specified item.
        /// </summary>
        /// <param name="item">The item fo whcih to determine equip state.</param>
        /// <returns>A boolean value indicating if the item is equipped.</returns>
        public bool IsEquipped(IItem item)
        {
            if (item == null)
            {
                return false;
            }
            // There is one slot per ItemType, so equipping replaces whatever held that type.
            return EquippedItems[(int)item.ItemType] == item;
        }

        /// <summary>
        /// Equips the player with the specified item.
        /// </summary>
        /// <param name="item">The item to equip.</param>
        public void EquipItem(IItem item)
        {
            if (item == null)
            {
                return;
            }

            // Only owned, equippable items are accepted. Equipping identifies the item and
            // recalculates effects.
            if (!OwnedItems.Contains(item))
            {
                return;
            }

            if (item.UseType != ItemUseType.Equip)
            {
                return;
            }

            EquippedItems[(int)item.ItemType] = item;
            item.IsIdentified = true;

            BrimstoneGame.SingletonReference.Audio.PlayCue("equipitem");
            RecalculateEffects();
        }

        /// <summary>
        /// Uses an item, and consumes it if it has charges.
        /// </summary>
        /// <param name="item">The item to use.</param>
        /// <returns>A boolean indicating the item's effect was used.</returns>
        public bool ConsumeItem(IItem item)
        {
            if (item.UseType != ItemUseType.Consume)
            {
                return false;
            }

            // if the player does not own the item.
            if (!OwnedItems.Contains(item))
            {
                return false;
            }

            // don't allow healing if the player already has full life
            if (item.HealingValue > 0 && CurrentLife == this.GetStatisticTotal(Statistic.MaxLife))
            {
                GameLogic.SingletonReference.ShowNotification("You are already fully healed!");
                return false;
            }

            BrimstoneGame.SingletonReference.Audio.PlayCue("usescroll");
            item.IsIdentified = true;
            item.ApplyEffect(this);
            this.RemoveItem(item);

            return true;
        }

        /// <summary>
        /// Uses the healing item with the closest healing value to their current health, which they own.
        /// </summary>
        private void UseBestHealing()
        {
            
            IEnumerable<IItem> healingItems = from x in OwnedItems where x.HealingValue > 0 select x;
            if (healingItems.Count() <= 0)
            {
                // no healing items
                GameLogic.SingletonReference.ShowNotification("You do not have any healing items!");
                return;
            }

            IItem use = null;
            int lifeNeeded = this.GetStatisticTotal(Statistic.MaxLife) - this.CurrentLife;
            foreach (IItem i in healingItems)
            {
                // The item nearest the missing life is chosen. With 30 missing, a 25 beats a 50 (5
                // against 20), and on a tie the first one found is kept.
                if (use == null || Math.Abs(lifeNeeded - i.HealingValue) < Math.Abs(lifeNeeded - use.HealingValue))
                {
                    use = i;
                }
            }

            if (ConsumeItem(use))
            {
                GameLogic.SingletonReference.ShowNotification(string.Format("You use a {0}.", use.Name));
            }
        }

        /// <summary>
        /// Dequips the player of the specified item.
        /// </summary>
        /// <param name="item">The item to dequip.</param>
        public void DequipItem(IItem item)
        {
            if (item == null)
            {
                return;
            }

            if (EquippedItems[(int)item.ItemType] == item)
            {
                EquippedItems[(int)item.ItemType] = null;
                RecalculateEffects();
            }
        }

        /// <summary>
        /// Dequips all cursed items from the player.
        /// </summary>
        public void DequipAllCursedItems()
        {
            for (int i = 0; i < (int)ItemType.MAXVALUE; i++)
            {
                if (EquippedItems[i] != null && EquippedItems[i].UseType == ItemUseType.Equip && EquippedItems[i].IsCursed)
                {
                    DequipItem(EquippedItems[i]);
                }
            }
           
            // remove cursed effects
            int idx = 0;
            // The index only advances when nothing is removed, so after a RemoveAt the next effect
            // slides into the same index and is still checked.
            while (idx < TemporaryEffects.Count())
            {
                if (GameLogic.SingletonReference.ItemManager.ItemEffects[TemporaryEffects[idx].EffectID].IsCurse)
                {
                    TemporaryEffects.RemoveAt(idx);
                }
                else
                {
                    idx++;
                }
            }
        }

        /// <summary>
        /// Recalculates any effects currently applied to the entity.
        /// </summary>
        protected override void RecalculateEffects()
        {
            base.RecalculateEffects();

            // this works on the premise that all the main non-effect stats have been calculated
            // without any effects and equipment bonuses.
            if (EquippedItems != null)
            {
                for (int i = 0; i < (int)ItemType.MAXVALUE; i++ )
                {
                    if (EquippedItems[i] != null && EquippedItems[i].UseType == ItemUseType.Equip)
                    {
                        EquippedItems[i].ApplyEffect(this);
                    }
                }
            }

            // Tier 2 statistics are rebuilt after equipment is applied, so they include its
            // bonuses.
            RecalculateTier2Statistics();
        }

        /// <summary>
        /// Called when new entity is created for remote players over the network.
        /// </summary>
        /// <param name="writer">The data stream the entity can write to.</param>
        protected override void WriteInitialDataToPacket(PacketWriter writer)
        {
            base.WriteInitialDataToPacket(writer);

            // The order here must match ReadInitialDataFromPacket: statistics, name, area and then
            // appearance.
            WriteStatisticsToPacket(writer);
            writer.Write(Name);
            writer.Write(AreaID.Value);
            writer.Write(_appearanceID);
        }

        /// <summary>
        /// Called by the manufacturer, when updating an entity from the network.
        /// </summary>
        /// <param name="reader">The data stream containing the remote data about the entity.</param>
        protected override void ReadInitialDataFromPacket(PacketReader reader)
        {
            base.ReadInitialDataFromPacket(reader);

            ReadStatisticsFromPacket(reader);
            Name = reader.ReadString();
            // The area is sent as a single byte.
            byte fromArea = reader.ReadByte();
            _appearanceID = reader.ReadByte();

            // These must match the areas set in ConfigureAndRegister, using the appearance just
            // read from the packet.
            SetAnimationArea((int)EntityAnimationKeys.Stand, new Rectangle(_appearanceID * 10 + 0, 0, 1, 1));
            SetAnimationArea((int)EntityAnimationKeys.Walk, new Rectangle(_appearanceID * 10 + 0, 0, 10, 1));
            SetAnimationArea((int)EntityAnimationKeys.Attack, new Rectangle(_appearanceID * 10 + 0, 1, 10, 1));
            SetAnimationArea((int)EntityAnimationKeys.Cast, new Rectangle(_appearanceID * 10 + 0, 2, 10, 1));
            SetAnimationArea((int)EntityAnimationKeys.Dying, new Rectangle(_appearanceID * 10 + 0, 3, 9, 1));
            SetAnimationArea((int)EntityAnimationKeys.Dead, new Rectangle(_appearanceID * 10 + 9, 3, 1, 1));
            SetAnimationArea((int)EntityAnimationKeys.Flinch, new Rectangle(_appearanceID * 10 + 0, 3, 1, 1));

            // get the area to add to
            if (GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[fromArea] != null)
            {
                GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[fromArea].AddEntity(this);
            }
            else
            {
                AreaID = fromArea;
            }

            if (GameLogic.SingletonReference.DisplayJoinMessages)
            {
                GameLogic.SingletonReference.ShowNotification(string.Format("{0} has joined our world.", Name));
            }
        }

        /// <summary>
        /// Set the player's selected appearance to use
        /// </summary>
        /// <param name="appearanceID">The identifier of the appearance.</param>
        public void SetAppearance(byte appearanceID)
        {
            _appearanceID = appearanceID;
        }

        /// <summary>
        /// Serializes the player to the specified stream.
        /// </summary>
        /// <param name="stream">The stream to write to.</param>
        public void WriteToStream(Stream stream)
        {
            // Fields are written in a fixed order that ReadFromStream must mirror exactly:
            // version, name, gold, level, appearance, experience, four base scores, item count,
            // items with equip flags, volumes and first-game flag.
            BinaryWriter writer = new BinaryWriter(stream);

            // write the values to the stream
            writer.Write(_version);
            writer.Write(Name);
            writer.Write(Gold);
            writer.Write(Level);
            writer.Write(_appearanceID);
            writer.Write(CurrentEXP);
            writer.Write(GetStatisticBase(Statistic.Strength));
            writer.Write(GetStatisticBase(Statistic.Dexterity));
            writer.Write(GetStatisticBase(Statistic.Toughness));
            writer.Write(GetStatisticBase(Statistic.Magic));

            // convert the item list to bytes
            writer.Write((byte)this.OwnedItems.Count);
            foreach (IItem i in this.OwnedItems)
            {
                i.WriteToStream(writer);
                writer.Write(this.IsEquipped(i));
            }

            writer.Write((Single)BrimstoneGame.SingletonReference.Audio.MusicVolume);
            writer.Write((Single)BrimstoneGame.SingletonReference.Audio.SfxVolume);
            writer.Write(_firstGame);
            
            // IsSaving is set by the autosave in Think and cleared only here, once the data has
            // been written.
            IsSaving = false;
        }

        /// <summary>
        /// Deserializes the player from the specified stream.
        /// </summary>
        /// <param name="stream">The stream to read from.</param>
        public void ReadFromStream(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            _version = reader.ReadByte();

            // read the values from the stream
            Name = reader.ReadString();
            Gold = reader.ReadInt32();
            Level = reader.ReadByte();
            // The version byte decides which fields exist. Appearance came with version 4, volumes
            // with 2 and the first-game flag with 3. Older saves also raise the update screen.
            if (_version >= 4)
            {
                _appearanceID = reader.ReadByte();
            }
            else
            {
                MenuHudCharacterSelection.ShowUpdateScreen = true;
            }
            // This goes through the CurrentEXP setter, so Level must already be loaded for
            // TargetEXP to be right. A stored value at or over the target levels up on load, and
            // the trial cap applies here too.
            this.CurrentEXP = reader.ReadUInt32();
            this.SetStatisticBase(Statistic.Strength, reader.ReadUInt16());
            this.SetStatisticBase(Statistic.Dexterity, reader.ReadUInt16());
            this.SetStatisticBase(Statistic.Toughness, reader.ReadUInt16());
            this.SetStatisticBase(Statistic.Magic, reader.ReadUInt16());
                 
            int itemCount = reader.ReadByte();
            for (int i = 0; i < itemCount; i++)
            {
                IItem item = new Item(reader);
                this.OwnedItems.Add(item);
                bool equipped = reader.ReadBoolean();
                if (equipped)
                {
                    // Equipped items are put straight into their slots, with no cue and no
                    // RecalculateEffects call.
                    this.EquippedItems[(int)item.ItemType] = item;
                }
            }

            if (_version >= 2)
            {
                BrimstoneGame.SingletonReference.Audio.MusicVolume = reader.ReadSingle();
                BrimstoneGame.SingletonReference.Audio.SfxVolume = reader.ReadSingle();
            }

            if (_version >= 3)
            {
                _firstGame = reader.ReadBoolean();
            }

            // convert from old version
            _version = 4;
        }
    }
}
