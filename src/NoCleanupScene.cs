/*
 * A scene whose exit only stops its running actions and does not call the base exit handling.
 */
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using PuzzleGameDemo;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Imaging;

namespace PuzzleGameDemo
{
	/// <summary>
	/// シーン削除時にノードを消さない
	/// </summary>
	public class NoCleanupScene : Scene
	{
		public override void OnEnter()
		{
			base.OnEnter();
		}
		public override void OnExit()
		{
			StopAllActions();
		}
	}
}
