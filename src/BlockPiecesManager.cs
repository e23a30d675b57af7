/*
 * Fills the fixed set of tray slots with piece data and keeps them drawn. Data comes from one of
 * four sources: random picks from a pool chosen by score, saved ids, given data, or a safe set
 * filtered by a caller's check. Init subscribes to the score feed, and OnScoreChanged swaps the
 * pool that GenerateRandomPieceData draws from. After a fully random fill, the ids of the first
 * three slots are sent one frame later on GenerateBlockObservable. GetBlockPieceCachedIndexes
 * turns the slots back into ids, with -1 for hidden ones, in the same form that
 * GenerateNewBlocks(int[]) reads. Awake must run before OnDestroy or any random fill, because it
 * creates the subject they use.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;
using DG.Tweening;
using BoardGame;
using BoardGame.Pool;
using Random = UnityEngine.Random;

namespace PuzzleBlock
{
    public class BlockPiecesManager : MonoBehaviour, IBlockPiecesManager
    {
        [Required]
        [SerializeField]
        private BlockPiece[] blockPieces;

        [Required]
        [SerializeField]
        private AllPiecesDatabase _allPiecesDatabase;

        [Required]
        [SerializeField]
        private LevelDatabase _levelDatabase;

        [Required]
        [SerializeField]
        private LevelPieceDatabase _safeLevelDatabase;

        /// <summary>
        /// Emits the piece ids of slots 0, 1 and 2 after each fully random fill, and completes when
        /// this object is destroyed.
        /// </summary>
        public IObservable<Tuple<int, int, int>> GenerateBlockObservable { get; private set; }
        /// <summary>
        /// True while at least one slot is active, meaning its piece has not been placed or hidden.
        /// </summary>
        public bool HaveActiveBlockPiece
        {
            get
            {
                for (var i = 0; i < blockPieces.Length; i++)
                {
                    if (blockPieces[i].IsActive)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Buffer reused by GetBlockPieceCachedIndexes; the same array is returned on every call,
        /// so a caller holding it sees later calls overwrite it.
        /// </summary>
        private int[] _cacheIndexes;
        private IScoreManager _scoreManager;
        private IDisposable _scoreSubcribe;
        /// <summary>
        /// Pool for random picks, chosen by score; it is null until the first throttled score
        /// arrives.
        /// </summary>
        private PieceData[] _currentPiecesData;
        private readonly List<BlockPiece> _blockPieceList  =new List<BlockPiece>();
        private Subject<Tuple<int, int, int>> _generateBlockSubject;

        /// <summary>
        /// Rebuilds and returns one shared list of the active slots on each read, so a list kept
        /// from an earlier read changes with the next read.
        /// </summary>
        public List<BlockPiece> blockPieceList
        {
            get
            {
                _blockPieceList.Clear();
                for (var i = 0; i < blockPieces.Length; i++)
                {
                    if (blockPieces[i].IsActive)
                    {
                        _blockPieceList.Add(blockPieces[i]);
                    }
                }
                
                return _blockPieceList;
            }
        }
        private void Awake()
        {
            _generateBlockSubject = new Subject<Tuple<int, int, int>>();
            GenerateBlockObservable = _generateBlockSubject.AsObservable();
        }

        private void OnDestroy()
        {
            // The null check covers the case where Init was never called.
            _scoreSubcribe?.Dispose();
            _generateBlockSubject.OnCompleted();
            _generateBlockSubject.Dispose();
        }

        public IBlockPiecesManager Init(IScoreManager scoreManager)
        {
            _scoreManager = scoreManager;
            // Dropping the old subscription first lets Init run again without two score feeds both
            // writing the pool.
            _scoreSubcribe?.Dispose();
            _scoreSubcribe = _scoreManager.CurrentScore
                .Throttle(TimeSpan.FromMilliseconds(50))
                .Subscribe(OnScoreChanged);
            return this;
        }

        /// <summary>
        /// With null, every slot gets random data. Otherwise slot i takes the id at position i, and
        /// a slot is hidden if it lies past the array's end, has a negative id, or has an id the
        /// database does not return. Example: indexes {5, -1} on three slots shows slot 0 with
        /// piece 5 and hides slots 1 and 2.
        /// </summary>
        public void GenerateNewBlocks(int[] blockPieceIndexes = null)
        {
            for (int i = 0; i < blockPieces.Length; i++)
            {
                var isGenerateBlock = false;
                if (blockPieceIndexes == null)
                {
                    blockPieces[i].CurrentPieceData = GenerateRandomPieceData();
                    isGenerateBlock = true;
                }
                else if (i <= blockPieceIndexes.Length - 1 && blockPieceIndexes[i] >= 0)
                {
                    blockPieces[i].CurrentPieceData = _allPiecesDatabase.GetPieceDataById(blockPieceIndexes[i]);
                    isGenerateBlock = blockPieces[i].CurrentPieceData != null;
                }

                blockPieces[i].gameObject.SetActive(isGenerateBlock);
                blockPieces[i].IsActive = isGenerateBlock;
                blockPieces[i].DrawBlock();
            }

            // Only a random fill is announced; loading saved ids sends nothing. The tuple holds
            // exactly three ids, so at least three slots are needed.
            if (blockPieceIndexes == null && blockPieces.Length >= 3)
            {
                // The ids are copied into locals now, so the event sent a frame later carries this
                // fill even if the slots change before then.
                var id0 = (int)blockPieces[0].CurrentPieceData.pieceId;
                var id1 = (int)blockPieces[1].CurrentPieceData.pieceId;
                var id2 = (int)blockPieces[2].CurrentPieceData.pieceId;

                Observable.TimerFrame(1).Subscribe((_ =>_generateBlockSubject.OnNext(new Tuple<int, int, int>(id0, id1, id2))));
            }
        }
        
        /// <summary>
        /// Uses the given data directly, and a null entry hides its slot. The array is read once
        /// per slot, and this overload sends no GenerateBlockObservable event.
        /// </summary>
        public void GenerateNewBlocks(PieceData[] blockPieceDatas)
        {
            for (int i = 0; i < blockPieces.Length; i++)
            {
                var isGenerateBlock = false;
                if (blockPieceDatas[i] != null)
                {
                    blockPieces[i].CurrentPieceData = blockPieceDatas[i];
                    isGenerateBlock = true;
                }

                blockPieces[i].gameObject.SetActive(isGenerateBlock);
                blockPieces[i].IsActive = isGenerateBlock;
                blockPieces[i].DrawBlock();
            }
        }

        /// <summary>
        /// Calls InitBlockSprite on every piece in the full database, not only on the pieces shown
        /// in the slots.
        /// </summary>
        public void GenerateNewSpriteForBlock()
        {
            for (var i = 0; i < _allPiecesDatabase.pieceDatas.Length; i++)
            {
                _allPiecesDatabase.pieceDatas[i].InitBlockSprite();
            }
        }
        
        /// <summary>
        /// Works on active slots only. Before each slot it shuffles the safe set, then tries those
        /// pieces in order and keeps the first one validateFunc accepts.
        /// </summary>
        public void GenerateHelpBlock(Func<PieceData, bool> validateFunc)
        {
            var currentPiecesToHelp = blockPieceList;
            for (int i = 0; i < currentPiecesToHelp.Count; i++)
            {
                GameHelper.Shuffle(_safeLevelDatabase.pieceDatas);
                for (var j = 0; j < _safeLevelDatabase.pieceDatas.Length; j++)
                {
                    // The data is assigned before the check, so validateFunc is judged with the
                    // slot already holding it. If no piece passes, the slot keeps the last piece
                    // tried.
                    currentPiecesToHelp[i].CurrentPieceData = _safeLevelDatabase.pieceDatas[j];

                    if (validateFunc(currentPiecesToHelp[i].CurrentPieceData))
                        break;
                }

            }
            
            // The slots are redrawn once at the end, not after every attempt.
            RedrawAllBlock();
        }

        /// <summary>
        /// Hidden slots give -1, which GenerateNewBlocks(int[]) reads as "hide". Example: three
        /// slots holding pieces 4 and 7, with slot 2 already placed, give {4, 7, -1}.
        /// </summary>
        public int[] GetBlockPieceCachedIndexes()
        {
            if (_cacheIndexes == null)
            {
                _cacheIndexes = new int[blockPieces.Length];
            }

            for (int i = 0; i < blockPieces.Length; i++)
            {
                // A slot left without data (an id the database does not know) is hidden too.
                var cacheIndex = blockPieces[i].CurrentPieceData == null ? -1 : (int) blockPieces[i].CurrentPieceData.pieceId;
                _cacheIndexes[i] = blockPieces[i].IsActive ? cacheIndex : -1;
            }

            return _cacheIndexes;
        }
        
        /// <summary>
        /// Returns the first active slot holding that id, or null; if two active slots hold the
        /// same id, the earlier slot wins.
        /// </summary>
        public BlockPiece GetBlockPieceByPieceId(int pieceId)
        {
            for (var i = 0; i < blockPieces.Length; i++)
            {
                if (blockPieces[i].IsActive && pieceId == (int) blockPieces[i].CurrentPieceData.pieceId)
                {
                    return blockPieces[i];
                }
            }

            return null;
        }
        
        private void OnScoreChanged(int score)
        {
            // Falls back to the full database when the level database returns null for this score.
            _currentPiecesData = _levelDatabase.GetCurrentLevelDataBase(score) ?? _allPiecesDatabase.pieceDatas;
        }
        
        private PieceData GenerateRandomPieceData()
        {
            // The fallback covers a fill made before the first throttled score arrives, or when
            // Init was never called.
            _currentPiecesData = _currentPiecesData ?? _allPiecesDatabase.pieceDatas;

            // The int overload of Random.Range excludes its upper bound, so a pool of 5 pieces
            // gives an index from 0 to 4.
            return _currentPiecesData[Random.Range(0, _currentPiecesData.Length)];
        }
  
        private void RedrawAllBlock()
        {
            for (int i = 0; i < blockPieces.Length; i++)
            {
                blockPieces[i].DrawBlock();
            }
        }
    }
}
