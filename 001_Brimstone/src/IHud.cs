/*
 * Heads-up display with one active panel at a time, which can be shown without its transition. It
 * also shows modal messages with OK and cancel callbacks typed by MessageType, and runs through
 * update, prepare-render and render steps.
 */
using System;
using Microsoft.Xna.Framework;

namespace Brimstone
{
    public interface IHud
    {
        bool PanelsAreVisible { get; }
        bool MessageIsVisible { get; }
        IHudPanel ActivePanel { get; }
        void HideAllPanels();
        void HideMessage();
        void ShowPanel(IHudPanel panel);
        void ShowPanel(IHudPanel panel, bool skipTransition);
        void ShowMessage(string message, Action okAction, Action cancelAction, MessageType type);
        void Update(GameTime time);
        void PrepareRender(GameTime time);
        void Render(GameTime time);
    }
}
