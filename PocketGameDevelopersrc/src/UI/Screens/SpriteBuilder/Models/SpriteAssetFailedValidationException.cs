/*
 * Exception type reporting a failed sprite asset validation, holding a message and optionally the
 * exception that caused it.
 */
using System;

namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder.Models
{
    public class SpriteAssetFailedValidationException : Exception
    {
        public SpriteAssetFailedValidationException(string message) : base(message) { }
        public SpriteAssetFailedValidationException(string message, Exception inner) : base(message, inner) { }
    }
}
