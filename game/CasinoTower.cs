/*
 * Runs a stacking mini-game on an 8-row by 7-column grid of pooled UI blocks. A row of ghost
 * blocks slides back and forth on the active row, and the player's Go press drops it; blocks not
 * resting on the row below fall, and each one shortens the next row. Update drives two timed loops
 * chosen by the game state: a move tick whose interval shrinks as the speed grows each turn, and a
 * freeze tick that settles falling blocks one row per step before the next row starts. Blocks move
 * between bloxPool, the current worm list and the _grid rows; once the top row is filled, the
 * bottom row goes back to the pool and the grid scrolls down. The score counts placed rows, the
 * best score is saved under a fixed key, and the score goes to the finish callback when the window
 * is disabled.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CasinoTower : BaseWindow, IMiniGame
{
	/// <summary>
	/// Update acts only on MovingWorm and Freezed; in NotStarted and GameOver each frame leaves the
	/// grid untouched.
	/// </summary>
	private enum GameState
	{
		NotStarted,
		MovingWorm,
		Freezed,
		GameOver
	}

	private const int ROW_COUNT = 8;

	private const int COL_COUNT = 7;

	private const int WORM_INIT_LENGTH = 3;

	private const float WORM_INIT_MOVESPEED = 3f;

	private const string NAME__BEST_SCORE = "CasinoTowerBest";

	public RectTransform gridBotLeftPosRectTr;

	public Image imgSelectedRow;

	public Image imgGameOver;

	public Button btnNext;

	public Button btnFinish;

	public GameObject objLoading;

	public GameObject objRightNums;

	public GameObject objLeftNums;

	/// <summary>
	/// Grid cell size in UI units; block positions and the row highlight are offsets of this length
	/// from gridBotLeftPosRectTr.
	/// </summary>
	public ObscuredFloat blockLength = 10f;

	/// <summary>
	/// Added to the move speed at the start of each turn, so each new row moves faster.
	/// </summary>
	public ObscuredFloat moveSpeedIncStep = 0.4f;

	public ObscuredFloat loadingTime = 2f;

	/// <summary>
	/// Idle blocks. Pooled blocks are parked off-screen rather than deactivated, and CreateWorm
	/// draws each new row from here.
	/// </summary>
	public List<CasinoTowerBlock> bloxPool = new List<CasinoTowerBlock>();

	public List<TextLocalization> txtlsScoreRight = new List<TextLocalization>();

	public List<TextLocalization> txtlsScoreLeft = new List<TextLocalization>();

	private ObscuredBool _wormMoveSideIsRight = true;

	private ObscuredBool _shouldStartFromRight;

	private ObscuredInt _score = 0;

	private ObscuredInt _bestScore;

	/// <summary>
	/// Grid row the worm is on; 0 is the bottom and ROW_COUNT - 1 the top.
	/// </summary>
	private int _curActiveRow;

	/// <summary>
	/// Column of the worm's leftmost block.
	/// </summary>
	private int _wormPos;

	/// <summary>
	/// Length of the next worm; it drops by one for every block that lands over a gap and does not
	/// grow again until RestartGame.
	/// </summary>
	private int _nextTurnWormLength = WORM_INIT_LENGTH;

	/// <summary>
	/// Move steps per second; the step interval is its reciprocal.
	/// </summary>
	private ObscuredFloat _wormMoveSpeed = WORM_INIT_MOVESPEED;

	private ObscuredFloat _moveTimeCounter;

	private float _freezeStepTimeCounter;

	/// <summary>
	/// Seconds between settling steps; a falling block drops one row per step.
	/// </summary>
	private float _freezeStepMaxTime = 0.12f;

	private float _loadingTimeCounter;

	/// <summary>
	/// True while the intro countdown runs; the buttons ignore clicks until it ends, although the
	/// worm already moves.
	/// </summary>
	private bool _isLoading = true;

	private CasinoTower.GameState _curGameState;

	/// <summary>
	/// Rows from bottom to top, each a COL_COUNT array whose null entries are empty cells; blocks
	/// are stored here only once settled.
	/// </summary>
	private List<CasinoTowerBlock[]> _grid = new List<CasinoTowerBlock[]>();

	/// <summary>
	/// Blocks of the current row in left-to-right column order, moved together by MoveWorm.
	/// </summary>
	private List<CasinoTowerBlock> _worm = new List<CasinoTowerBlock>();

	public RectTransform rctTrTitle;

	public RectTransform rctTr_EnPos_Title;

	public RectTransform rctTrScoreTitle;

	public RectTransform rctTr_EnPos_ScoreTitle;

	public RectTransform rctTrScore;

	public RectTransform rctTr_EnPos_Score;

	public RectTransform rctTrHighScoreTitle;

	public RectTransform rctTr_EnPos_HighScoreTitle;

	public RectTransform rctTrHighScore;

	public RectTransform rctTr_EnPos_HighScore;

	public RectTransform rctTrGameOverScoreTitle;

	public RectTransform rctTr_EnPos_GameOverScoreTitle;

	public RectTransform rctTrGameOverScore;

	public RectTransform rctTr_EnPos_GameOverScore;

	public RectTransform rctTrGameOverHighScoreTitle;

	public RectTransform rctTr_EnPos_GameOverHighScoreTitle;

	public RectTransform rctTrGameOverHighScore;

	public RectTransform rctTr_EnPos_GameOverHighScore;

	public TextLocalization txtlScore;

	public TextLocalization txtlBestScore;

	public TextLocalization txtlGameOverScore;

	public TextLocalization txtlGameOverBestScore;

	private Action<int> _onFinish;

	private Action _onCancel;

	protected override void Awake()
	{
		base.Awake();
		this.btnNext.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnClick_BtnGo));
		this.btnFinish.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnClick_BtnFinish));
	}

	/// <summary>
	/// Resets the game on every enable. The best score is loaded after RestartGame, so the stored
	/// value replaces whatever an earlier session left; int.Parse throws if the stored text is not
	/// an integer.
	/// </summary>
	private void OnEnable()
	{
		this._isLoading = true;
		this._loadingTimeCounter = this.loadingTime;
		this.objLoading.SetActive(true);
		this.objRightNums.SetActive(false);
		this.objLeftNums.SetActive(false);
		base.StartCoroutine("Loading");
		this.RestartGame();
		this.SetBestScore(int.Parse(DataAccessManager.LoadStringFromDisk(NAME__BEST_SCORE, "0")));
		SoundManager.instance.PlaySoundEffect(SoundEffectType.CasinoTowerIntro, null);
		SoundManager.instance.MuteBackgroundMusic(true);
	}

	/// <summary>
	/// Counts loadingTime down by frame time, then hides the loading object, shows the row numbers
	/// and lets input through.
	/// </summary>
	private IEnumerator Loading()
	{
		while (true)
		{
			this._loadingTimeCounter -= Time.deltaTime;
			if (this._loadingTimeCounter <= 0f)
			{
				break;
			}
			yield return null;
		}
		this._isLoading = false;
		this.objLoading.SetActive(false);
		this.objRightNums.SetActive(true);
		this.objLeftNums.SetActive(true);
		yield break;
	}

	/// <summary>
	/// For English, moves each title and score label to the position of its paired English anchor.
	/// </summary>
	private void Start()
	{
		if (GameManager.instance.defualtLanguage == LocalizationManager.Languages.en)
		{
			this.rctTrTitle.anchoredPosition = this.rctTr_EnPos_Title.anchoredPosition;
			this.rctTrScoreTitle.anchoredPosition = this.rctTr_EnPos_ScoreTitle.anchoredPosition;
			this.rctTrScore.anchoredPosition = this.rctTr_EnPos_Score.anchoredPosition;
			this.rctTrHighScoreTitle.anchoredPosition = this.rctTr_EnPos_HighScoreTitle.anchoredPosition;
			this.rctTrHighScore.anchoredPosition = this.rctTr_EnPos_HighScore.anchoredPosition;
			this.rctTrGameOverScoreTitle.anchoredPosition = this.rctTr_EnPos_GameOverScoreTitle.anchoredPosition;
			this.rctTrGameOverScore.anchoredPosition = this.rctTr_EnPos_GameOverScore.anchoredPosition;
			this.rctTrGameOverHighScoreTitle.anchoredPosition = this.rctTr_EnPos_GameOverHighScoreTitle.anchoredPosition;
			this.rctTrGameOverHighScore.anchoredPosition = this.rctTr_EnPos_GameOverHighScore.anchoredPosition;
		}
	}

	/// <summary>
	/// Each frame advances one timer by Time.deltaTime; when it reaches zero it is reset and one
	/// step runs, so at most one move or settling step happens per frame.
	/// </summary>
	private void Update()
	{
		switch (this._curGameState)
		{
		case CasinoTower.GameState.MovingWorm:
		{
			this._moveTimeCounter = (float)this._moveTimeCounter - Time.deltaTime;
			if (this._moveTimeCounter <= 0f)
			{
				this.ResetMoveTimeCounter();
				this.MoveWorm();
			}
			break;
		}
		case CasinoTower.GameState.Freezed:
		{
			this._freezeStepTimeCounter -= Time.deltaTime;
			if (this._freezeStepTimeCounter <= 0f)
			{
				this.ResetFreezeStepTimerCounter();
				// Cleared by any block that was still unstable when this step began, so the turn
				// ends on the step after the last block settles.
				bool allBlocksStable = true;
				for (int i = 0; i < this._worm.Count; i++)
				{
					// On the bottom row nothing is ever dead, so every block settles at once.
					if (this._curActiveRow == 0)
					{
						this._worm[i].IsStable = true;
						this._grid[this._curActiveRow][this._worm[i].ColIndex] = this._worm[i];
					}
					else if (!this._worm[i].IsStable)
					{
						allBlocksStable = false;
						if (!this._worm[i].IsDead)
						{
							// Supported blocks settle in place on the active row.
							this._worm[i].IsStable = true;
							this._grid[this._curActiveRow][this._worm[i].ColIndex] = this._worm[i];
						}
						else if (this._worm[i].RowIndex > 0 && this._grid[this._worm[i].RowIndex - 1][this._worm[i].ColIndex] == null)
						{
							// A dead block drops one row per step while the cell below it is
							// empty. Example: a dead block at row 3 over empty rows 2 and 1, with
							// a block at row 0, reaches row 1 after two steps and settles there on
							// the third.
							this.RelocateBlock(this._worm[i], this._worm[i].RowIndex - 1, this._worm[i].ColIndex);
						}
						else
						{
							// The block has reached row 0 or sits on an occupied cell, so it is
							// stored at its own row, which can be below the active row.
							this._worm[i].IsStable = true;
							this._grid[this._worm[i].RowIndex][this._worm[i].ColIndex] = this._worm[i];
							SoundManager.instance.PlaySoundEffect(SoundEffectType.CasinoTowerBrickCrash, null);
						}
					}
				}
				if (allBlocksStable)
				{
					if (this._curActiveRow + 1 < ROW_COUNT)
					{
						this.SetCurActiveRow(this._curActiveRow + 1);
					}
					else
					{
						// At the top, the bottom row is pooled and removed and an empty row is
						// appended. This shifts every row down one index while _curActiveRow stays
						// at the top; RelocateRow then moves each block to its new row.
						this.AddBloxToPool(this._grid[0]);
						this._grid.RemoveAt(0);
						this._grid.Add(new CasinoTowerBlock[COL_COUNT]);
						// Relabels the rows so the numbers follow the score: at the first scroll
						// the score is 8, so the labels start at 2.
						this.SetNumTxts((int)this._score - ROW_COUNT + 2);
						for (int j = 0; j < this._grid.Count; j++)
						{
							this.RelocateRow(this._grid[j], j);
						}
					}
					// Each new worm starts from the side opposite the last one.
					this._shouldStartFromRight = !this._shouldStartFromRight;
					this.CreateWorm(this._curActiveRow, this._nextTurnWormLength);
					this.StartMoving();
				}
			}
			break;
		}
		}
	}

	/// <summary>
	/// Restores background music and reports the score to the caller of Play on every disable,
	/// whatever the game state.
	/// </summary>
	private void OnDisable()
	{
		SoundManager.instance.MuteBackgroundMusic(false);
		if (this._onFinish != null)
		{
			this._onFinish((int)this._score);
		}
	}

	/// <summary>
	/// Returns every grid block and worm block to the pool, rebuilds ROW_COUNT empty rows and
	/// starts a fresh worm of WORM_INIT_LENGTH on the bottom row from the left.
	/// </summary>
	private void RestartGame()
	{
		this.SetScore(0);
		this.SetCurActiveRow(0);
		this._wormPos = 0;
		this._nextTurnWormLength = WORM_INIT_LENGTH;
		this._wormMoveSpeed = WORM_INIT_MOVESPEED;
		this._wormMoveSideIsRight = true;
		this._shouldStartFromRight = true;
		this.SetNumTxts(1);
		for (int i = 0; i < this._grid.Count; i++)
		{
			for (int j = 0; j < this._grid[i].Length; j++)
			{
				if (this._grid[i][j] != null)
				{
					this.AddBlockToPool(this._grid[i][j]);
				}
			}
			this._grid[i] = null;
		}
		this._grid.Clear();
		this._grid = null;
		this._grid = new List<CasinoTowerBlock[]>();
		for (int k = 0; k < ROW_COUNT; k++)
		{
			this._grid.Add(new CasinoTowerBlock[COL_COUNT]);
		}
		// The old worm blocks must be back in the pool before CreateWorm draws new ones.
		this.AddBloxToPool(this._worm);
		this.CreateWorm(this._curActiveRow, this._nextTurnWormLength);
		this.imgGameOver.gameObject.SetActive(false);
		this.btnFinish.gameObject.SetActive(false);
		this.btnNext.interactable = true;
		this.StartMoving();
	}

	/// <summary>
	/// Does nothing if the worm is already moving. The counter is reset before the speed rises, so
	/// the first step of a turn uses the old speed: on the first turn it comes after 1/3 s, and
	/// later steps come every 1/3.4 s with the default step of 0.4.
	/// </summary>
	private void StartMoving()
	{
		if (this._curGameState == CasinoTower.GameState.MovingWorm)
		{
			return;
		}
		this._curGameState = CasinoTower.GameState.MovingWorm;
		this.ResetMoveTimeCounter();
		this.IncreaseMoveSpeed();
	}

	private void ResetMoveTimeCounter()
	{
		this._moveTimeCounter = (ObscuredFloat)(1f / (float)this._wormMoveSpeed);
	}

	/// <summary>
	/// Shifts every worm block one column toward the current side and updates _wormPos. At an edge
	/// it flips direction and recurses once, so the worm still moves that tick. Example: a worm of
	/// length 3 moving right reaches _wormPos 4, where 4 + 3 &gt;= 7, so it turns and moves to
	/// columns 3 to 5.
	/// </summary>
	private void MoveWorm()
	{
		if (this._wormMoveSideIsRight)
		{
			if (this._wormPos + this._worm.Count >= COL_COUNT)
			{
				this._wormMoveSideIsRight = false;
				this.MoveWorm();
			}
			else
			{
				for (int i = 0; i < this._worm.Count; i++)
				{
					this.RelocateBlock(this._worm[i], this._curActiveRow, this._wormPos + i + 1);
				}
				this._wormPos++;
			}
		}
		else if (this._wormPos == 0)
		{
			this._wormMoveSideIsRight = true;
			this.MoveWorm();
		}
		else
		{
			for (int j = 0; j < this._worm.Count; j++)
			{
				this.RelocateBlock(this._worm[j], this._curActiveRow, this._wormPos + j - 1);
			}
			this._wormPos--;
		}
	}

	/// <summary>
	/// Drops the worm: each block turns solid, and above the bottom row any block over an empty
	/// cell is marked dead and shortens the next worm by one. If no length is left the game ends
	/// without scoring the row; otherwise the score rises by one and the freeze steps in Update
	/// settle the blocks. A second Go press while blocks settle is ignored.
	/// </summary>
	private void StartFreeze()
	{
		if (this._curGameState == CasinoTower.GameState.Freezed)
		{
			return;
		}
		this._curGameState = CasinoTower.GameState.Freezed;
		this.ResetFreezeStepTimerCounter();
		bool anyBlockOverhangs = false;
		for (int i = 0; i < this._worm.Count; i++)
		{
			this._worm[i].SetIsGhost(false);
			if (this._curActiveRow != 0 && this._grid[this._curActiveRow - 1][this._worm[i].ColIndex] == null)
			{
				anyBlockOverhangs = true;
				this._worm[i].SetIsDead(true);
				this._nextTurnWormLength--;
			}
		}
		if (this._nextTurnWormLength <= 0)
		{
			this.StartGameOver();
		}
		else
		{
			if (anyBlockOverhangs)
			{
				SoundManager.instance.PlaySoundEffect(SoundEffectType.CasinoTowerBrickMiss, null);
			}
			else
			{
				SoundManager.instance.PlaySoundEffect(SoundEffectType.CasinoTowerBrickPlace, null);
			}
			this.SetScore((int)this._score + 1);
		}
	}

	private void ResetFreezeStepTimerCounter()
	{
		this._freezeStepTimeCounter = this._freezeStepMaxTime;
	}

	/// <summary>
	/// Shows the final and best scores, reports the score and disables the Go button; Update stays
	/// idle in this state until RestartGame.
	/// </summary>
	private void StartGameOver()
	{
		this._curGameState = CasinoTower.GameState.GameOver;
		this.txtlGameOverScore.SetText(false, this._score.ToString());
		this.txtlGameOverBestScore.SetText(false, this._bestScore.ToString());
		UserManager.instance.SendTowerHighScore("Tower", (int)this._score);
		this.imgGameOver.gameObject.SetActive(true);
		this.btnFinish.gameObject.SetActive(true);
		this.btnNext.interactable = false;
		SoundManager.instance.PlaySoundEffect(SoundEffectType.CasinoTowerGameOver, null);
	}

	/// <summary>
	/// Removes and returns count consecutive pooled blocks that end just before the last one.
	/// Example: with 10 pooled blocks and count 3 it takes indices 6 to 8. GetRange throws if the
	/// pool holds fewer than count + 1 blocks.
	/// </summary>
	private List<CasinoTowerBlock> GetBloxFromPool(int count)
	{
		List<CasinoTowerBlock> list = new List<CasinoTowerBlock>();
		int index = this.bloxPool.Count - count - 1;
		list = this.bloxPool.GetRange(index, count);
		this.bloxPool.RemoveRange(index, count);
		return list;
	}

	/// <summary>
	/// Null entries are skipped.
	/// </summary>
	private void AddBloxToPool(List<CasinoTowerBlock> blocks)
	{
		for (int i = 0; i < blocks.Count; i++)
		{
			if (blocks[i] != null)
			{
				this.AddBlockToPool(blocks[i]);
			}
		}
	}

	/// <summary>
	/// Null cells are skipped, so sparse grid rows can be passed in directly.
	/// </summary>
	private void AddBloxToPool(CasinoTowerBlock[] blocks)
	{
		for (int i = 0; i < blocks.Length; i++)
		{
			if (blocks[i] != null)
			{
				this.AddBlockToPool(blocks[i]);
			}
		}
	}

	/// <summary>
	/// Hides a block by moving it far off-screen rather than deactivating it.
	/// </summary>
	private void AddBlockToPool(CasinoTowerBlock block)
	{
		(block.transform as RectTransform).anchoredPosition = new Vector2(-100000f, -100000f);
		this.bloxPool.Add(block);
	}

	/// <summary>
	/// Gives each block in the row the new row index, with its array position as its column.
	/// </summary>
	private void RelocateRow(CasinoTowerBlock[] row, int rowIndex)
	{
		for (int i = 0; i < row.Length; i++)
		{
			if (row[i] != null)
			{
				this.RelocateBlock(row[i], rowIndex, i);
			}
		}
	}

	/// <summary>
	/// Stores the cell in the block and places it at gridBotLeftPosRectTr plus (col, row) times
	/// blockLength; with blockLength 10, column 2 row 3 sits 20 units right and 30 up.
	/// </summary>
	private void RelocateBlock(CasinoTowerBlock block, int row, int col)
	{
		block.RowIndex = row;
		block.ColIndex = col;
		(block.transform as RectTransform).anchoredPosition = this.gridBotLeftPosRectTr.anchoredPosition + new Vector2(block.ColIndex, block.RowIndex) * (float)this.blockLength;
	}

	/// <summary>
	/// Draws length blocks from the pool and lays them out side by side on the row as unsettled,
	/// live ghost blocks. A worm starting from the right sits flush with the right edge: length 3
	/// gives _wormPos 4 and columns 4 to 6.
	/// </summary>
	private void CreateWorm(int row, int length)
	{
		this._worm.Clear();
		this._worm = null;
		this._worm = this.GetBloxFromPool(length);
		this._wormMoveSideIsRight = this._shouldStartFromRight;
		this._wormPos = ((!this._wormMoveSideIsRight) ? (COL_COUNT - this._worm.Count) : 0);
		for (int i = 0; i < this._worm.Count; i++)
		{
			this._worm[i].IsStable = false;
			this._worm[i].SetIsDead(false);
			this._worm[i].SetIsGhost(true);
			this.RelocateBlock(this._worm[i], row, this._wormPos + i);
		}
	}

	private void IncreaseMoveSpeed()
	{
		this._wormMoveSpeed = (float)this._wormMoveSpeed + (float)this.moveSpeedIncStep;
	}

	/// <summary>
	/// Shows the score and raises the best score as soon as the score passes it; the best score is
	/// saved right away.
	/// </summary>
	private void SetScore(int val)
	{
		this._score = val;
		this.txtlScore.SetText(false, this._score.ToString());
		if ((int)this._score > (int)this._bestScore)
		{
			this.SetBestScore((int)this._score);
		}
	}

	private void SetBestScore(int val)
	{
		this._bestScore = val;
		DataAccessManager.SaveStringToDisk(this._bestScore.ToString(), NAME__BEST_SCORE);
		this.txtlBestScore.SetText(false, this._bestScore.ToString());
	}

	/// <summary>
	/// Moves the highlight image to the active row's height and keeps its x.
	/// </summary>
	private void SetCurActiveRow(int val)
	{
		this._curActiveRow = val;
		(this.imgSelectedRow.transform as RectTransform).anchoredPosition = new Vector2((this.imgSelectedRow.transform as RectTransform).anchoredPosition.x, this.gridBotLeftPosRectTr.anchoredPosition.y + this._curActiveRow * (float)this.blockLength);
	}

	/// <summary>
	/// Label i on each side gets startNum + i; RestartGame passes 1, and each scroll moves the
	/// start up in step with the score.
	/// </summary>
	private void SetNumTxts(int startNum)
	{
		for (int i = 0; i < this.txtlsScoreRight.Count; i++)
		{
			this.txtlsScoreRight[i].SetText(false, (startNum + i).ToString());
			this.txtlsScoreLeft[i].SetText(false, (startNum + i).ToString());
		}
	}

	/// <summary>
	/// The click sound plays even while loading, but the drop waits until loading ends.
	/// </summary>
	private void OnClick_BtnGo()
	{
		SoundManager.instance.PlaySoundEffect(SoundEffectType.CasinoPushButton, null);
		if (this._isLoading)
		{
			return;
		}
		this.StartFreeze();
	}

	private void OnClick_BtnFinish()
	{
		if (this._isLoading)
		{
			return;
		}
		this.Close();
	}

	/// <summary>
	/// Opens the window and keeps the callbacks; _onFinish receives the score in OnDisable.
	/// </summary>
	public void Play(Action<int> onFinish, Action onCancel)
	{
		this.Open();
		this._onFinish = onFinish;
		this._onCancel = onCancel;
	}
}
