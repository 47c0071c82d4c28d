/*
 * Shows a titled block of text in a centred panel until B is pressed, then returns to the panel it
 * was opened from. The constructor word-wraps the text into _details. It splits the text on
 * spaces, splits words further on newlines and feeds each piece to ProcessWord, which keeps the
 * current line in workingString and its width in paragraphWidth. The panel height then follows
 * from the line count, and Render draws one line every 25 pixels.
 */
namespace Brimstone.Hud
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using Microsoft.Xna.Framework;
   using Microsoft.Xna.Framework.Graphics;
   using Microsoft.Xna.Framework.Input;
   using Simian;
   using Simian.Core;

   public class GameplayHudMonologuePanel : HudPanelBase
   {
      private BrimstoneGame _game;
      private List<string> _details = new List<string>();
      private IHudPanel _returnPanel;
      private readonly int _panelWidth = 600;
      private float paragraphWidth;
      private string workingString;

      public GameplayHudMonologuePanel(IHud parent, IHudPanel returnPanel, string title, string details)
         : base(parent, Rectangle.Empty)
      {
         _game = BrimstoneGame.SingletonReference;
         _returnPanel = returnPanel;

         this.Title = title;
         this.MessageB = "Close";

         var splitWords = details.Split(' ');
         foreach (var word in splitWords)
         {
            if (word.Contains('\n'))
            {
               var subWords = word.Split('\n');
               for (int i = 0; i < subWords.Count(); i++)
               {
                  // Pieces after the first one started after a newline, so they force a new line.
                  ProcessWord(subWords[i], i != 0);
               }
            }
            else
            {
               ProcessWord(word, false);
            }
         }
         // A final forced break pushes the last partial line into _details.
         ProcessWord(" ", true);

         // The height is 115 plus 25 per line, e.g. 6 lines give 265, centred on 360 so the top
         // sits at 360 - 132 = 228.
         var panelHeight = 115 + (_details.Count * 25);
         // The panel is centred on a 1280x720 screen and is 600 wide, so its X is 340.
         this.PanelArea = new Rectangle(640 - _panelWidth / 2, 360 - panelHeight / 2, _panelWidth, panelHeight);
      }

      private void ProcessWord(string word, bool forceNewLine)
      {
         float wordWidth = _game.Renderer.DefaultFont.MeasureString(word).X;
         // A line breaks when forced or when the word would push it past 540 pixels (panel width
         // minus 60); the word then starts the new line.
         if (forceNewLine || paragraphWidth + wordWidth > _panelWidth - 60)
         {
            _details.Add(workingString);
            workingString = string.Empty;
            paragraphWidth = 0f;
         }
         // Each word counts its measured width plus one pixel for the space appended after it.
         paragraphWidth += wordWidth + 1f;
         workingString += word + " ";
      }

      public override bool HandleInput(GameTime time)
      {
         if (BrimstoneGame.SingletonReference.ActivePlayer.Pressed(Buttons.B))
         {
            Parent.ShowPanel(_returnPanel, true);
            return true;
         }
         return false;
      }
      
      public override void Render(GameTime time)
      {
         base.Render(time);

         var renderPosition = InternalTopLeft;
         var renderOffset = new Vector2(0, 25);
         foreach (var details in _details)
         {
            _game.Renderer.RenderText(details, renderPosition, Color.White, Vector2.Zero);
            renderPosition += renderOffset;
         }
      }
   }
}
