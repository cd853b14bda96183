/*
 * Contract for stepping through named level layers by index, exposing the current layer's name and
 * the full list of names.
 */
using System.Collections.Generic;

namespace PocketGameDeveloper.src.LevelPlacementHelpers {
    public interface ILevelLayerProvider {
		string CurrentLayerName { get; }
        void SetLayerIndex(int index);
        void MoveNextLayer();
        void MovePreviousLayer();
        List<string> AllLayerNames();
    }
}
