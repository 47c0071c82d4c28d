/*
 * Draws the in-game HUD: a bottom-left frame with a shader-driven life bubble, an easing
 * experience bar and a level-up banner, plus a fading name with either a lifebar or a context-tip
 * panel for the player's current target, and an animated save icon while saving. Render opens the
 * renderer's batch and draws these pieces only while no panel is visible, then calls base.Render
 * and closes the batch. RenderUtilities ends that batch to draw with a custom effect and then
 * reopens it, so it must run between BeginRender and FinishRender. PrepareRender forwards to the
 * metaballs texture that the life bubble effect later samples.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Simian.Core;


namespace Brimstone.Hud
{
	public class GameplayHud : HudBase
	{
		private IPlayerEntity _player;
		private Texture2D _hudTexture;
		private Texture2D _perlinTexture;
		private Effect _lifeBubbleEffect;
		private MetaballsTexture _lifeBubbleMetaballs;
		private IAnimatedSprite _saveIcon;
		private BrimstoneGame _game;
		private AnimatedSprite _levelUpSprite;
		/// <summary>
		/// Fade level of the target display, kept within 0..1 between frames.
		/// </summary>
		private float _targetAlpha;
		/// <summary>
		/// Last non-null target, kept so its name can keep fading out after the player loses the
		/// target.
		/// </summary>
		private IEntity _lastTarget;
		/// <summary>
		/// Displayed XP fill width in pixels, eased toward the true value each frame.
		/// </summary>
		private int _renderXP;

		/// <summary>
		/// Set once the level-up animation has been started for the current stretch of unspent
		/// points, so it plays once instead of restarting every frame.
		/// </summary>
		private bool _levelUpSpriteAnimationStarted;

		/// <summary>
		/// All assets are loaded through the singleton game's content manager, so the game must
		/// exist before a HUD is built.
		/// </summary>
		public GameplayHud( IPlayerEntity player, IGameLogic logic ) : base()
		{
			_game = BrimstoneGame.SingletonReference;
			_player = player;
			_hudTexture = _game.Content.Load<Texture2D>( "hudset" );
			_perlinTexture = _game.Content.Load<Texture2D>( "perlinnoise" );
			_lifeBubbleEffect = _game.Content.Load<Effect>( "lifebubble" );

			_levelUpSprite = new AnimatedSprite( _hudTexture, new Point( 320, 128 ) );
			_levelUpSprite.SetAnimationArea( 0, new Rectangle( 0, 5, 7, 1 ) );
			
			_lifeBubbleMetaballs = new MetaballsTexture( _game.Renderer.GraphicsDevice, 256, 256, 50, 50, 100f, 192, 192, _game.Content.Load<Texture2D>( "smoke" ) );

			_saveIcon = new AnimatedSprite( _hudTexture, new Point( 64, 64 ) );
			_saveIcon.SetAnimationArea( 0, new Rectangle( 0, 1, 32, 1 ) );
			_saveIcon.SetAnimation( 0, 20, AnimationType.LoopOneWay );
		}

		public override void PrepareRender( GameTime time )
		{
			_lifeBubbleMetaballs.PrepareRender( time );
		}

		public override void Render( GameTime time )
		{
			_game.Renderer.BeginRender();

			// While a panel is visible, only base.Render draws between the batch calls.
			if( !PanelsAreVisible )
			{
				RenderUtilities( time );
				RenderTargetInformation( time );

				if( _player.IsSaving )
				{
					_saveIcon.Update( time );
					_saveIcon.Render( time, new Vector2( _game.Renderer.TitleSafeArea.Right - 64, _game.Renderer.TitleSafeArea.Bottom - 64 ), Vector2.Zero, 0f, Vector2.One, Color.White, Vector2.Zero );
				}
			}

			base.Render( time );

			_game.Renderer.FinishRender();
		}

		public override void ShowPanel( IHudPanel panel, bool skipTransition )
		{
			// The panel switches immediately; skipTransition only suppresses the change sound.
			ActivePanel = panel;
			if( !skipTransition )
			{
				BrimstoneGame.SingletonReference.Audio.PlayCue( "panelchange" );
			}
		}

		private void RenderTargetInformation( GameTime time )
		{
			if( _player.TargetEntity != null )
			{
				// Fades in at 10 per second and out at 5 per second; at 60 fps that is about 0.17
				// per frame in, reaching full in 0.1 s, and a 0.2 s fade out.
				_targetAlpha += (float)time.ElapsedGameTime.TotalSeconds * 10f;
				_lastTarget = _player.TargetEntity;
			}
			else if( _targetAlpha > 0f )
			{
				_targetAlpha -= (float)time.ElapsedGameTime.TotalSeconds * 5f;
			}
			
			// Clamping keeps a long frame from pushing alpha outside 0..1.
			_targetAlpha = Math.Max( 0, Math.Min( 1f, _targetAlpha ) );

			if( _targetAlpha > 0f && _lastTarget != null )
			{
				// Every channel is scaled by alpha, so text and panels fade toward transparent
				// black together.
				var color = new Color( _targetAlpha, _targetAlpha, _targetAlpha, _targetAlpha );

				var namePosition = new Vector2( _game.Renderer.ScreenDimensions.X / 2f, _game.Renderer.TitleSafeArea.Y );
				Vector2 nameDimensions = _game.Renderer.DefaultFont.MeasureString( _lastTarget.DisplayName );
				// Named colours are faded the same way, each byte channel divided by 256 and
				// multiplied by alpha.
				var bossColor = new Color( _targetAlpha * ( BrimstoneConstants.BossCreatureNameColor.R / 256f ),
										   _targetAlpha * ( BrimstoneConstants.BossCreatureNameColor.G / 256f ),
										   _targetAlpha * ( BrimstoneConstants.BossCreatureNameColor.B / 256f ),
										   _targetAlpha );

				var uniqueBossColor = new Color( _targetAlpha * ( BrimstoneConstants.MajorBossCreatureNameColor.R / 256f ),
												 _targetAlpha * ( BrimstoneConstants.MajorBossCreatureNameColor.G / 256f ),
												 _targetAlpha * ( BrimstoneConstants.MajorBossCreatureNameColor.B / 256f ),
												 _targetAlpha );

				bool isUnique = _lastTarget != null && _lastTarget.IsUnique;

				// Colour priority: unique targets use the major-boss colour, otherwise targets
				// with a creature modifier use the boss colour, otherwise faded white.
				_game.Renderer.RenderText( _lastTarget.DisplayName, namePosition - new Vector2( nameDimensions.X / 2f, 0 ), isUnique ? uniqueBossColor : _lastTarget.CreatureModifierID.HasValue ? bossColor : color, Vector2.Zero );

				if( !string.IsNullOrEmpty( _lastTarget.UseContextTip ) )
				{
					Vector2 contextDimensions = _game.Renderer.DefaultFont.MeasureString( _lastTarget.UseContextTip ) + new Vector2( 20, 0 );
					// Width is the tip text plus 20 px padding plus the 78 px left cap and 50 px
					// right cap; the panel sits 22 px below the name and is recentred on screen.
					var contextPanelRect = new Rectangle( 0, (int)namePosition.Y + 22, (int)contextDimensions.X + 78 + 50, 48 );
					contextPanelRect.X = (int)_game.Renderer.CentreScreen.X - contextPanelRect.Width / 2;

					// Drawn as three slices: left cap, right cap, and a one-pixel source column
					// stretched across the middle so the panel fits any tip length.
					_game.Renderer.AlphaBlendSpriteBatch.Draw( _hudTexture, new Rectangle( contextPanelRect.X, contextPanelRect.Y, 78, contextPanelRect.Height ), new Rectangle( 192, 144, 78, contextPanelRect.Height ), color );
					_game.Renderer.AlphaBlendSpriteBatch.Draw( _hudTexture, new Rectangle( contextPanelRect.Right - 50, contextPanelRect.Y, 50, contextPanelRect.Height ), new Rectangle( 271, 144, 50, contextPanelRect.Height ), color );
					_game.Renderer.AlphaBlendSpriteBatch.Draw( _hudTexture, new Rectangle( contextPanelRect.X + 78, contextPanelRect.Y, contextPanelRect.Width - ( 78 + 50 ), contextPanelRect.Height ), new Rectangle( 270, 144, 1, contextPanelRect.Height ), color );

					_game.Renderer.RenderText( _lastTarget.UseContextTip, new Vector2( contextPanelRect.X + 85, contextPanelRect.Y + 12 ), color, Vector2.Zero );
					// A context tip replaces the lifebar and description for this target.
					return;
				}
				
				if( !_lastTarget.IsDead && ( _lastTarget.IsPlayer || _lastTarget.IsCreature ) )
				{
					var lifebarTextureArea = new Rectangle( 469, 389, 214, 28 );
					var lifebarPosition = new Vector2( _game.Renderer.CentreScreen.X - lifebarTextureArea.Width / 2f, namePosition.Y + 22 );
					
					_game.Renderer.RenderTextureAlphaBlend( _hudTexture, lifebarPosition, lifebarTextureArea, color, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, Vector2.Zero );

					// The fill spans up to 150 px inside the 214 px frame; a living target shows
					// at least 2 px so near-zero life stays visible.
					int lifeWidth = (int)( _lastTarget.CurrentLifeAsPercentage * 150f );
					if( lifeWidth < 2 && !_lastTarget.IsDead )
					{
						lifeWidth = 2;
					}
					var lifePosition = new Vector2( _game.Renderer.CentreScreen.X - lifeWidth / 2, lifebarPosition.Y + 7 );
					
					// Source x shifts by half the missing width so the fill shrinks evenly from
					// both ends. Example: 50% life gives width 75, source x 501 + 37 = 538, drawn
					// at centre minus 37.
					var lifeTextureArea = new Rectangle( 501 + ( 150 - lifeWidth ) / 2, _lastTarget.IsCreature || _lastTarget.IsPlayer ? 418 : 438, lifeWidth, 16 );
					
					_game.Renderer.RenderTextureAlphaBlend( _hudTexture, lifePosition, lifeTextureArea, color, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, Vector2.Zero );

					// The description is centred 4 px below the lifebar frame.
					var descriptionPosition = new Vector2( _game.Renderer.ScreenDimensions.X / 2f, lifebarPosition.Y + lifebarTextureArea.Height + 4 );
					Vector2 descriptionDimensions = _game.Renderer.DefaultFont.MeasureString( _lastTarget.Description );
					descriptionPosition.X = descriptionPosition.X - descriptionDimensions.X / 2f;

					var descriptionColor = new Color( _targetAlpha * ( BrimstoneConstants.BossCreatureDescriptionColor.R / 256f ),
													  _targetAlpha * ( BrimstoneConstants.BossCreatureDescriptionColor.G / 256f ),
													  _targetAlpha * ( BrimstoneConstants.BossCreatureDescriptionColor.B / 256f ),
													  _targetAlpha );

					_game.Renderer.RenderText( _lastTarget.Description, descriptionPosition, descriptionColor, Vector2.Zero );
				}
			}
		}

		private void RenderUtilities( GameTime time )
		{
			// The frame is anchored 64 px left of the title-safe area and 176 px above its bottom
			// edge.
			var framePosition = new Vector2( _game.Renderer.TitleSafeArea.X - 64, _game.Renderer.TitleSafeArea.Bottom - 64 - 112);

			int lifeSphereHeight = 138;

			if( _player.UnallocatedAbilityPoints > 0 )
			{
				Vector2 newAbilityPointAvailablePosition = framePosition + new Vector2( 416, 34 );

				// Starts the one-shot animation on the first frame that points are available; the
				// flag keeps SetAnimation from restarting it every frame.
				if( !_levelUpSpriteAnimationStarted )
				{
					_levelUpSprite.SetAnimation( 0, 15, AnimationType.Once );
					_levelUpSpriteAnimationStarted = true;
				}

				// The banner appears once the level-up sprite reaches its third frame.
				if( _levelUpSprite.CurrentFrame >= 2 )
				{
					_game.Renderer.RenderTextureAlphaBlend( _hudTexture, newAbilityPointAvailablePosition, new Rectangle( 960, 512, 320, 64 ), Color.White, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, Vector2.Zero );
				}

				_levelUpSprite.Update( time );
				_levelUpSprite.Render( time, newAbilityPointAvailablePosition - new Vector2( 0, 16 ), Vector2.Zero, 0f, Vector2.One, Color.White, Vector2.Zero );
			}
			else
			{
				// Resetting lets the animation play again the next time points become available.
				_levelUpSpriteAnimationStarted = false;
			}

			_game.Renderer.RenderTextureAlphaBlend( _hudTexture, framePosition, new Rectangle( 0, 192, 1020, 190 ), Vector2.Zero );

			// Percent of progress bar to render based on the player's health
			int renderLifeWidth = (int)( _player.TargetLifeAsPercentage * lifeSphereHeight );
			if( renderLifeWidth > lifeSphereHeight )
			{
				renderLifeWidth = lifeSphereHeight;
			}

			// Closes the shared batch so the life bubble can be drawn in its own batch with the
			// custom effect.
			_game.Renderer.FinishRender();

			// fancy life bubbly shader
			_game.Renderer.AlphaBlendSpriteBatch.Begin( SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, _lifeBubbleEffect );
			// Texture slots 1 and 2 pass the metaballs and Perlin noise to the effect alongside
			// the sprite texture in slot 0.
			_game.Renderer.GraphicsDevice.Textures[ 1 ] = _lifeBubbleMetaballs;
			_game.Renderer.GraphicsDevice.Textures[ 2 ] = _perlinTexture;

			// rangeStart and range give the bubble's source rectangle (1024,361, 198 x 138) in
			// normalised texture coordinates, matching the rectangle drawn below.
			_lifeBubbleEffect.Parameters[ "rangeStart" ].SetValue( new Vector2(1024f/_hudTexture.Width, 361f/_hudTexture.Height) );
			_lifeBubbleEffect.Parameters[ "range" ].SetValue( new Vector2( 198 / (float)_hudTexture.Width, lifeSphereHeight / (float)_hudTexture.Height) );
			_lifeBubbleEffect.Parameters[ "lifePercent" ].SetValue( _player.CurrentLifeAsPercentage );

			_lifeBubbleEffect.CurrentTechnique.Passes[ 0 ].Apply();

			_game.Renderer.RenderTextureAlphaBlend( _hudTexture, framePosition + new Vector2(0f,29f), new Rectangle( 1024, 361, 198, lifeSphereHeight ), Vector2.Zero );

			_game.Renderer.AlphaBlendSpriteBatch.End();
			// Reopens the standard batch so the later HUD drawing and Render's FinishRender have
			// an open batch.
			_game.Renderer.BeginRender();

			// lite-glass
			_game.Renderer.RenderTextureAlphaBlend( _hudTexture, framePosition + new Vector2( 0f, 29f ), new Rectangle( 1024, 221, 198, lifeSphereHeight ), new Color(0.4f,0.4f,0.4f,0.4f), 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, Vector2.Zero );

			// 752 px is the full XP fill width, scaled by the CurrentEXP / TargetEXP fraction.
			const int MaxBarWidth = 752;

			// Percent of progress bar to render based on the player's xp
			int targetRenderXP = (int)( (float)_player.CurrentEXP / _player.TargetEXP * MaxBarWidth );

			// Eases upward at max(120, 4 × remaining gap) px per second: at 60 fps, a 400 px gap
			// advances about 26 px this frame and a 20 px gap about 2 px.
			if( _renderXP < targetRenderXP )
			{
				_renderXP += (int)( time.ElapsedGameTime.TotalSeconds * Math.Max( 120f, ( targetRenderXP - _renderXP ) * 4f ) );
			}

			// Snaps down at once when the target shrinks, and trims any overshoot from the step
			// above.
			if( _renderXP > targetRenderXP )
			{
				_renderXP = targetRenderXP;
			}

			// Source width equals _renderXP, so the fill is cropped from the left of the texture
			// rather than scaled.
			_game.Renderer.RenderTextureAlphaBlend( _hudTexture, framePosition + new Vector2( 203, 108), new Rectangle( 1225, 234, _renderXP, 24 ), Color.White, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, Vector2.Zero );

			// The bar frame is drawn after the fill so it overlaps the fill's edges.
			_game.Renderer.RenderTextureAlphaBlend( _hudTexture, framePosition + new Vector2( 197, 102), new Rectangle( 1222, 357, 761, 35 ), Color.White, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, Vector2.Zero );
		}
	}
}
