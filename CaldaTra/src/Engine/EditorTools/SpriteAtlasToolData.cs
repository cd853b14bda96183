/*
 * Keeps the slot bookkeeping for one asset's sprite atlases: for each image size, an ordered list
 * of atlases and the slot index each still has free. Slots are numbered row by row, so slot n sits
 * at column n modulo the column count and row n divided by it. A newly registered atlas starts
 * with free index 0. GetNewImageInSpriteAtlas hands that index out and moves it forward by one
 * until the last slot is used; the list is then empty and the atlas counts as full. The structure
 * is protobuf-serialized and can be merged, remapped to new atlas ids and deep copied.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using ProtoBuf;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;

namespace CaldaTra.Engine.EditorTools
{
    [ProtoContract]
    public class SpriteAtlasToolData : BaseEditorToolData
    {
        //Vars for the picker
        [ProtoMember(1)]
        public Dictionary<int, List<OrderedSameSizeSpriteAtlasInfo>> ImageSizeToSpriteAtlasMapping { get; set; }

        /// <summary>
        /// Slot layout of one atlas that holds only ImageSize-square images; the main constructor
        /// derives columns and rows from the pixel size.
        /// </summary>
        [ProtoContract]
        public class OrderedSameSizeSpriteAtlasInfo
        {
            [ProtoMember(1)]
            public int ImageSize { get; set; }
            [ProtoMember(2)]
            public int PixelWidth { get; set; }
            [ProtoMember(3)]
            public int PixelHeight { get; set; }
            /// <summary>
            /// Read from the front; RegisterNewEmptySpriteAtlas starts it at [0], and
            /// GetNewImageInSpriteAtlas advances or removes that entry.
            /// </summary>
            [ProtoMember(4)]
            public List<int> NextIndicesToFill { get; set; } 
            [ProtoMember(5)]
            public int NumberOfColumns { get; set; }
            [ProtoMember(6)]
            public int NumberOfRows { get; set; }
            [ProtoMember(7)]
            public ulong SpriteAtlasId { get; set; }

            /// <summary>
            /// Leaves every member at its default, with NextIndicesToFill null; protobuf-net can
            /// create instances through it before filling members from the stream.
            /// </summary>
            public OrderedSameSizeSpriteAtlasInfo()
            {
                
            }

            public OrderedSameSizeSpriteAtlasInfo(ulong spriteAtlasId, int imageSize, int pixelWidth, int pixelHeight, List<int> nextIndicesToFill)
            {
                this.SpriteAtlasId = spriteAtlasId;
                this.ImageSize = imageSize;
                this.PixelWidth = pixelWidth;
                this.PixelHeight = pixelHeight;
                this.NextIndicesToFill = nextIndicesToFill;

                // Integer division drops any remainder: a 500-pixel-wide atlas of 32-pixel images
                // has 15 columns, and its last 20 pixels are never used.
                NumberOfColumns = PixelWidth / ImageSize;
                NumberOfRows = PixelHeight/ImageSize;
            }

            /// <summary>
            /// The free-index list is copied, so the copy and the original hand out slots
            /// independently.
            /// </summary>
            public OrderedSameSizeSpriteAtlasInfo DeepCopy()
            {
                var nextIndicesToFill = new List<int>();
                nextIndicesToFill.AddRange(NextIndicesToFill);
                return new OrderedSameSizeSpriteAtlasInfo(SpriteAtlasId, ImageSize, PixelWidth, PixelHeight, nextIndicesToFill);
            }
        }
        
        public SpriteAtlasToolData()
        {
            ImageSizeToSpriteAtlasMapping = new Dictionary<int, List<OrderedSameSizeSpriteAtlasInfo>>();
        }

        public bool SpriteAtlasExistsForImageSize(int imageSize)
        {
            List<OrderedSameSizeSpriteAtlasInfo> spInfoList;
            if (ImageSizeToSpriteAtlasMapping.TryGetValue(imageSize, out spInfoList))
            {
                return spInfoList.Count > 0;
            }
            return false;
        }

        /// <summary>
        /// Ids are gathered through a set, so an atlas listed twice, as can happen after
        /// MergeState, appears once; the order is not defined.
        /// </summary>
        public List<ulong> AllSpriteAtlasIds()
        {
            var allAtlasesInThisAsset = new HashSet<ulong>();
            foreach (var bucketList in ImageSizeToSpriteAtlasMapping)
            {
                foreach (var orderedAtlasInfo in bucketList.Value)
                {
                    allAtlasesInThisAsset.Add(orderedAtlasInfo.SpriteAtlasId);
                }
            }

            return allAtlasesInThisAsset.ToList();
        }

        /// <summary>
        /// Only the last atlas in the list for this size is checked, because the loop body returns
        /// on its first pass. Free slots in an earlier atlas do not make this true.
        /// </summary>
        public bool CurrentSpriteAtlasHasRoom(int imageSize)
        {
            List<OrderedSameSizeSpriteAtlasInfo> spInfoList;
            if (ImageSizeToSpriteAtlasMapping.TryGetValue(imageSize, out spInfoList))
            {
                //Get the most recent sp added
                if (spInfoList.Count == 0)
                {
                    return false;
                }

                int scanSpritePosition = spInfoList.Count - 1;
                while (scanSpritePosition >= 0)
                {
                    var orderedSP = spInfoList[scanSpritePosition];
                    return orderedSP.NextIndicesToFill.Count > 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Takes the first atlas in list order that has a free index, turns that index into a pixel
        /// rectangle and consumes it. For 32-pixel images in a 512-wide atlas there are 16 columns,
        /// so index 17 gives column 1, row 1 and a 32 by 32 rectangle at (32, 32). Returns false
        /// with id 0 and an empty rectangle when no atlas of that size has room.
        /// </summary>
        public bool GetNewImageInSpriteAtlas(int imageSize, out ulong atlasId, out Rectangle imageDestination)
        {
            atlasId = 0;
            imageDestination = Rectangle.Empty;
            List<OrderedSameSizeSpriteAtlasInfo> spInfoList;
            if (ImageSizeToSpriteAtlasMapping.TryGetValue(imageSize, out spInfoList))
            {
                if (spInfoList.Count == 0)
                {
                    return false;
                }

                for (int orderedSpriteAtlasesPosition = 0; orderedSpriteAtlasesPosition < spInfoList.Count; orderedSpriteAtlasesPosition++)
                {
                    var orderedSP = spInfoList[orderedSpriteAtlasesPosition];
                    if (orderedSP.NextIndicesToFill.Count > 0)
                    {
                        var scanNumber = orderedSP.NextIndicesToFill[0];
                        var col = scanNumber% orderedSP.NumberOfColumns;
                        var row = scanNumber / orderedSP.NumberOfColumns;
                        col *= orderedSP.ImageSize;
                        row *= orderedSP.ImageSize;

                        //Remove this image sprite number from the pool of available sprites
                        if (orderedSP.NextIndicesToFill.Count > 1)
                        {
                            // With several free indices queued, the first one is simply dropped.
                            orderedSP.NextIndicesToFill.RemoveAt(0);
                        }
                        //Update the list
                        else
                        {
                            //Get the total number of available positions for the atlas
                            var totalNumberOfPositionsInAtlas = orderedSP.NumberOfRows*orderedSP.NumberOfColumns;
                            //If we've used all possible locations on the atlas, remove this as a sprite atlas we can pull from when getting sprite images
                            if (scanNumber >= totalNumberOfPositionsInAtlas - 1)
                            {
                                // Index 255 in a 16 by 16 atlas is its last slot, so the list is
                                // emptied and the atlas is treated as full from then on.
                                orderedSP.NextIndicesToFill.RemoveAt(0);
                            }
                            //Otherwise there's only 1 possible destination necessary left - for the sake of cleanliness let's just update the value
                            else
                            {
                                // Otherwise the single entry becomes the next index, so slots fill
                                // in the order 0, 1, 2 and so on.
                                orderedSP.NextIndicesToFill[0] = scanNumber + 1;
                            }
                        }

                        imageDestination = new Rectangle(col, row, imageSize, imageSize);
                        atlasId = orderedSP.SpriteAtlasId;
                        return true;
                    }
                }
            }
            return false;
        }

        public int NumberOfAtlasesForSize(int imageSize)
        {
            List<OrderedSameSizeSpriteAtlasInfo> spInfoList;
            if (ImageSizeToSpriteAtlasMapping.TryGetValue(imageSize, out spInfoList))
            {
                return spInfoList.Count;
            }
            return 0;
        }

        /// <summary>
        /// Appends the atlas to the end of this size's list, creating the list on first use, with
        /// slot 0 as its only free index. The slot grid comes from the atlas texture's width and
        /// height.
        /// </summary>
        public void RegisterNewEmptySpriteAtlas(SpriteAtlas atlas, int imageSize)
        {
            List<OrderedSameSizeSpriteAtlasInfo> spInfoList = null;
            if (!ImageSizeToSpriteAtlasMapping.TryGetValue(imageSize, out spInfoList))
            {
                spInfoList = new List<OrderedSameSizeSpriteAtlasInfo>();
                ImageSizeToSpriteAtlasMapping[imageSize] = spInfoList;
            }
            
            spInfoList.Add(new OrderedSameSizeSpriteAtlasInfo(atlas.SerializedAssetId, imageSize, atlas.Texture.Ref.Width, atlas.Texture.Ref.Height, new List<int>{0}));
        }

        public override void MergeState(BaseEditorToolData toMergeIn)
        {
            MergeData((SpriteAtlasToolData)toMergeIn);
        }

        /// <summary>
        /// Appends the other data's atlas info objects to the matching size lists and creates lists
        /// for new sizes; the objects are shared, not copied, and duplicates are kept.
        /// </summary>
        private void MergeData(SpriteAtlasToolData toMerge)
        {
            var otherSpritePaths = toMerge.ImageSizeToSpriteAtlasMapping;
            foreach (var kvp in otherSpritePaths)
            {
                List<OrderedSameSizeSpriteAtlasInfo> spInfoList = null;
                if (!ImageSizeToSpriteAtlasMapping.TryGetValue(kvp.Key, out spInfoList))
                {
                    spInfoList = new List<OrderedSameSizeSpriteAtlasInfo>();
                    ImageSizeToSpriteAtlasMapping[kvp.Key] = spInfoList;
                }
                spInfoList.AddRange(kvp.Value);
            }
        }

        /// <summary>
        /// Each atlas id found in the map is replaced and the rest are kept; with 5 mapped to 9,
        /// atlas 5 becomes 9 and atlas 6 stays 6.
        /// </summary>
        public override void RemapAssetIds(Dictionary<ulong, ulong> oldToNewAssetIds)
        {
            //Remap all sprite atlases registered with this
            foreach (var kvp in ImageSizeToSpriteAtlasMapping)
            {
                var sizeForSpriteAtlases = kvp.Key;
                var elementsThatUseImageSize = kvp.Value;
                foreach (var ordereSpriteAtlasInfo in elementsThatUseImageSize)
                {
                    var spId = ordereSpriteAtlasInfo.SpriteAtlasId;
                    ulong remappedId = 0;
                    if (!oldToNewAssetIds.TryGetValue(spId, out remappedId))
                    {
                        remappedId = spId;
                    }
                    ordereSpriteAtlasInfo.SpriteAtlasId = remappedId;
                }
            }
        }

        /// <summary>
        /// New dictionaries, lists and info objects are built, so using up free slots in the copy
        /// leaves the original untouched.
        /// </summary>
        public override BaseEditorToolData DeepCopy()
        {
            var imageSizeToSpriteAtlasMapping = new Dictionary<int, List<OrderedSameSizeSpriteAtlasInfo>>();
            foreach (var kvp in ImageSizeToSpriteAtlasMapping)
            {
                var orderedSpriteAtlasInfoListCopy = new List<OrderedSameSizeSpriteAtlasInfo>();
                foreach (var ordereSpriteAtlasInfo in kvp.Value)
                {
                    orderedSpriteAtlasInfoListCopy.Add(ordereSpriteAtlasInfo.DeepCopy());
                }
                imageSizeToSpriteAtlasMapping[kvp.Key] = orderedSpriteAtlasInfoListCopy;
            }

            return new SpriteAtlasToolData
            {
                ImageSizeToSpriteAtlasMapping = imageSizeToSpriteAtlasMapping
            };
        }
    }
}
