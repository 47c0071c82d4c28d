/*
 * Lists network games of one session type at the current difficulty for the active player. The
 * player can join one, create a new one, search again or go back to the difficulty panel.
 * Searching runs asynchronously: FindAvailableSessions sets the Searching state, which blocks all
 * input and hides the button labels until FindGameResult fills the session list. Render draws the
 * found sessions itself from _serverDetails and uses the menu only for its selected index. Joining
 * or creating a session opens the gameplay start panel for it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics;
using Simian.Core;

namespace Brimstone.Hud
{
    public class MenuHudCreateOrFindGamesPanel : HudPanelBase
    {
        /// <summary>
        /// Holds what Render shows for one found session, next to the session object that Join
        /// needs.
        /// </summary>
        private struct ServerDetails
        {
            public string Name { get; private set; }
            public int PlayerCount { get; private set; }
            public AvailableNetworkSession Session { get; private set; }

            public ServerDetails(string name, int playerCount, AvailableNetworkSession session)
                : this()
            {
                this.Name = name;
                this.PlayerCount = playerCount;
                this.Session = session;
            }
        }

        private enum FindGameState
        {
            /// <summary>
            /// None lasts until a search starts; if the player is not signed in it stays None, so
            /// no status text is drawn and input is accepted.
            /// </summary>
            None,
            Searching,
            FinishedWithResults,
            FinishedWithNoResults
        }

        private BrimstoneGame _game = null;
        private BrimstoneMenu<string> _menu = null;
        private IHudPanel _difficultyPanel = null;

        /// <summary>
        /// Indexed in step with _menu.Items, so a menu index selects the matching session.
        /// </summary>
        private List<ServerDetails> _serverDetails = new List<ServerDetails>();
        private NetworkSessionType _sessionType = NetworkSessionType.Local;
        private FindGameState _state = FindGameState.None;

        private Texture2D _hudset = null;

        public MenuHudCreateOrFindGamesPanel(IHud parent, IHudPanel difficultyPanel, NetworkSessionType sessionType)
            : base(parent, new Rectangle((int)BrimstoneGame.SingletonReference.Renderer.CentreScreen.X - 250, BrimstoneGame.SingletonReference.Renderer.TitleSafeArea.Top, 500, BrimstoneGame.SingletonReference.Renderer.TitleSafeArea.Height))
        {
            _game = BrimstoneGame.SingletonReference;

            // Any session type other than SystemLink is titled as a LIVE list.
            this.Title = sessionType == NetworkSessionType.SystemLink ? "SystemLink Games" : "Xbox LIVE Games";

            //Load texture
            _hudset = BrimstoneGame.SingletonReference.Content.Load<Texture2D>("hudset");

            //Initialise menu with empty list
            _menu = new BrimstoneMenu<string>(new List<string>());
            _menu.ActivePlayerIndex = _game.ActivePlayer;
            _menu.ActivePlayerIndexInputOnly = true;
            _menu.ItemSelected += new BasicMenu<string>.ItemSelectionHandler(_menu_ItemSelected);

            this.MessageA = "Select";
            this.MessageB = "Back";
            
            //Store external references
            _difficultyPanel = difficultyPanel;
            _sessionType = sessionType;

            //Search for sessions
            this.FindAvailableSessions();
        }

        private void _menu_ItemSelected(PlayerIndex player, int itemSelected)
        {
            //Selection outside the list of found games
            if (itemSelected < 0 || itemSelected >= _serverDetails.Count)
            {
                return;
            }

            // Stays null when Join throws, which sends control to the refresh-and-message branch
            // below.
            NetworkSession targetSession = null;

            try
            {
                //Attempt to join game
                targetSession = NetworkSession.Join(_serverDetails[itemSelected].Session);
            }
            catch
            {
                if (targetSession != null)
                {
                    targetSession.Dispose();
                }
            }

            //Joined successfully
            if (targetSession != null)
            {
                Parent.ShowPanel(new MenuHudGameplayStartPanel(Parent, targetSession));
            }
            else
            {
                // A failed join starts a new search before showing the message, so the list is
                // rebuilt behind it.
                this.FindAvailableSessions();
                Parent.ShowMessage("Unable to connect to the selected game.", null, null, MessageType.Ok);
            }
        }

        public override bool HandleInput(GameTime time)
        {
            // Input is ignored for the whole search, matching the labels Render clears.
            if (_state == FindGameState.Searching)
            {
                return false;
            }

            if (GamePadHelper.Pressed(_game.ActivePlayer, Buttons.X))
            {
                // X creates a new session with the active player as its only local gamer and opens
                // the start panel for it at once.
                Parent.ShowPanel(new MenuHudGameplayStartPanel(Parent, CreateNetworkSession(BrimstoneGame.SingletonReference.ActivePlayer, _sessionType)));
            }
            if (GamePadHelper.Pressed(_game.ActivePlayer, Buttons.Y))
            {
                FindAvailableSessions();
            }
            // The menu gets input only when B is not pressed, so a selection and going back never
            // happen in the same frame.
            if (GamePadHelper.Pressed(_game.ActivePlayer, Buttons.B))
            {
                Parent.ShowPanel(_difficultyPanel);
            }
            else
            {
                _menu.HandleInput(time);
            }

            return false;
        }

        public override void Render(GameTime time)
        {
            // The menu background video is requested on every frame this panel draws.
            BrimstoneGame.SingletonReference.VideoSetting = BackgroundVideoSetting.Menu;

            MessageY = (_state != FindGameState.Searching ? "Refresh List" : string.Empty);
            MessageA = (_state == FindGameState.FinishedWithResults ? "Join Game" : string.Empty);
            MessageB = (_state != FindGameState.Searching ? "Back" : string.Empty);
            MessageX = (_state != FindGameState.Searching ? "Create Game" : string.Empty);

            base.Render(time);

            Color textColour = new Color(30, 125, 255);

            switch (_state)
            {
                case FindGameState.Searching:
                    _game.Renderer.RenderText("Searching for games...", InternalTopLeft, textColour);
                    break;
                case FindGameState.FinishedWithNoResults:
                    _game.Renderer.RenderText("Search Finished - No results found.", InternalTopLeft, textColour);
                    break;
                case FindGameState.FinishedWithResults:
                    _game.Renderer.RenderText("Search Finished - " + _serverDetails.Count + " results found.", InternalTopLeft, textColour);

                    Rectangle topArea = new Rectangle(PanelArea.X + 3, (int)InternalTopLeft.Y + 90, PanelArea.Width - 7, PanelArea.Height);

                    // Index -1 draws the HOST and PLAYERS header one row above the list, at
                    // topArea.Y - 32; session i then sits at topArea.Y + 32 * i.
                    for (int i = -1; i < _menu.Items.Count; i++)
                    {
                        Vector2 position = new Vector2(topArea.X + 20, topArea.Y + 32 * i);
                        if (_menu.SelectedItemIndex == i)
                        {
                            // Uses the same hudset strip as an active BrimstoneMenu row; the
                            // header is highlighted only if the menu's selected index is -1.
                            BrimstoneGame.SingletonReference.Renderer.AlphaBlendSpriteBatch.Draw(_hudset, new Rectangle(topArea.X, (int)position.Y - 4, topArea.Width, 30), new Rectangle(1255, 144, 490, 32), BrimstoneConstants.PanelHighlightColor);
                        }

                        float playerPosition = 300;

                        if (i < 0)
                        {
                            BrimstoneGame.SingletonReference.Renderer.RenderText("HOST", position, BrimstoneConstants.PanelBodyTitleTextColor, Vector2.Zero);
                            BrimstoneGame.SingletonReference.Renderer.RenderText("PLAYERS", position + new Vector2(playerPosition, 0), BrimstoneConstants.PanelBodyTitleTextColor, Vector2.Zero);
                        }
                        else
                        {
                            BrimstoneGame.SingletonReference.Renderer.RenderText(_serverDetails[i].Name, position, Color.White, Vector2.Zero);
                            // Counts are shown out of 8, the maximum that CreateNetworkSession
                            // sets, and sit 20 pixels right of the PLAYERS heading.
                            BrimstoneGame.SingletonReference.Renderer.RenderText(_serverDetails[i].PlayerCount.ToString() + " / 8", position + new Vector2(20 + playerPosition, 0), Color.White, Vector2.Zero);
                        }
                    }
                    break;
            }
        }

        private void FindAvailableSessions()
        {
            // Without a signed-in active player no search starts and the state is left unchanged.
            if (!BrimstoneGame.SingletonReference.ActivePlayer.GetIsSignedIn())
            {
                return;
            }

            _state = FindGameState.Searching;

            NetworkSessionProperties searchProperties = new NetworkSessionProperties();
            // Slot 0 holds the difficulty, so the search returns only sessions created with the
            // same value in that slot.
            searchProperties[0] = BrimstoneGame.SingletonReference.Difficulty;

            // FindGameResult runs as the completion callback for this search.
            NetworkSession.BeginFind(_sessionType, new List<SignedInGamer>() { BrimstoneGame.SingletonReference.ActivePlayer.GetSignedInGamer() }, searchProperties, FindGameResult, null);
        }

        /// <summary>
        /// Async callback from BeginFind; it rebuilds both lists together so their indices stay
        /// matched, and sets the state last, so Render never reads the lists while they change.
        /// </summary>
        private void FindGameResult(IAsyncResult result)
        {
            IList<AvailableNetworkSession> availableSessions;
            // A search that fails ends as one that found nothing.
            try
            {
                availableSessions = NetworkSession.EndFind(result);
            }
            catch
            {
                availableSessions = new List<AvailableNetworkSession>();
            }

            List<string> items = new List<string>();
            _serverDetails.Clear();

            foreach (AvailableNetworkSession session in availableSessions)
            {
                // This text is never drawn; one entry per session only gives the menu the right
                // count for selection, while Render reads names and counts from _serverDetails.
                items.Add("menuplaceholdertokeepithappy");
                _serverDetails.Add(new ServerDetails(session.HostGamertag, session.CurrentGamerCount, session));
            }

            _menu.Items = items;
            _state = availableSessions.Count > 0 ? FindGameState.FinishedWithResults : FindGameState.FinishedWithNoResults;
        }

        private NetworkSession CreateNetworkSession(PlayerIndex playerIndex, NetworkSessionType sessionType)
        {
            //Set up network properties
            NetworkSessionProperties networkProperties = new NetworkSessionProperties();
            // Slot 0 carries the difficulty that FindAvailableSessions searches on, so only
            // players searching at the same difficulty see this game.
            networkProperties[0] = BrimstoneGame.SingletonReference.Difficulty;

            //Create
            var session = NetworkSession.Create(sessionType, new List<SignedInGamer>() { playerIndex.GetSignedInGamer() }, 8, 0, networkProperties);
            // The session allows up to 8 gamers with no private slots; players may join a game in
            // progress, and hosting can move to another machine if the host leaves.
            session.AllowJoinInProgress = true;
            session.AllowHostMigration = true;

            return session;
        }
    }
}
