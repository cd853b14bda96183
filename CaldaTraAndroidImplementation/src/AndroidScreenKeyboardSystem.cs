/*
 * Shows a text-input dialog and returns a task that completes with the entered text or a
 * cancellation. The task is returned at once, while the dialog is built and shown later on the UI
 * thread. The Ok button, the Cancel button and dismissing the dialog each try to complete the
 * task. Each call replaces the stored completion source and dialog.
 */
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Widget;
using Microsoft.Xna.Framework;
using Android.Text;
using CaldaTra.Engine.Systems;

namespace CaldaTra.AndroidImplementation
{
	public class AndroidScreenKeyboardSystem : IScreenKeyboardSystem
	{
		private TaskCompletionSource<ScreenInputResult> tcs;

		private AlertDialog alert;

		public void Initialize(ISystemProvider provider)
		{
		}

		public void PostInitialize(ISystemProvider provider)
		{
		}

		public Task<ScreenInputResult> ShowScreenKeyboard(string title, string description, string defaultText, ScreenInputType inputType)
		{
			tcs = new TaskCompletionSource<ScreenInputResult>();

			Game.Activity.RunOnUiThread(() =>
			{
				alert = new AlertDialog.Builder(Game.Activity).Create();

				alert.SetTitle(title);
				alert.SetMessage(description);

				EditText input = new EditText(Game.Activity)
				{
					Text = defaultText
				};

				if (defaultText != null)
				{
					// Puts the cursor after the default text, for example at position 5 for
					// "hello"; this step is skipped when the text is null.
					input.SetSelection(defaultText.Length);
				}

				if (inputType == ScreenInputType.Password)
				{
					input.InputType = InputTypes.ClassText | InputTypes.TextVariationPassword;
				}

				alert.SetView(input);

				alert.SetButton((int)DialogButtonType.Positive, "Ok", (sender, args) =>
				{
					// The IsCompleted checks keep SetResult from throwing if more than one of
					// these handlers fires for the same dialog.
					if (!tcs.Task.IsCompleted)
					{
						tcs.SetResult(
							new ScreenInputResult()
							{
								Result = input.Text,
								WasSuccess = true
							});
					}
				});

				alert.SetButton((int)DialogButtonType.Negative, "Cancel", (sender, args) =>
				{
					if (!tcs.Task.IsCompleted)
					{
						tcs.SetResult(
							new ScreenInputResult()
							{
								Result = string.Empty,
								WasSuccess = false
							});
					}
				});

				alert.CancelEvent += (sender, args) =>
				{
					if (!tcs.Task.IsCompleted)
					{
						tcs.SetResult(
							new ScreenInputResult()
							{
								Result = string.Empty,
								WasSuccess = false
							});
					}
				};

				alert.Show();
			});

			return tcs.Task;
		}
	}
}
