/*
 * Shows one tower block and holds the grid cell and state flags that CasinoTower reads and sets.
 * Each time a block becomes a ghost it picks a random sprite index and a lit or unlit look.
 * Turning solid shows the normal sprite at that same index, so the three sprite lists are read in
 * parallel and both normal lists need at least as many entries as sprsGhost. Dead blocks are
 * tinted red and all others white.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CasinoTowerBlock : MonoBehaviour
{
	[SerializeField]
	private Image img;

	[SerializeField]
	private List<Sprite> sprsGhost;

	[SerializeField]
	private List<Sprite> sprsNormal_LightOff;

	[SerializeField]
	private List<Sprite> sprsNormal_LightOn;

	private bool _isStable;

	private bool _isDead;

	private int _rowIndex;

	private int _colIndex;

	private bool _isGhost = true;

	private int _sprIndex;

	private bool _isSprLightOn = true;

	/// <summary>
	/// Random.Range(0f, 1f) returns a value at or below this about 60% of the time, which picks the
	/// lit solid sprite.
	/// </summary>
	private float _lightOnChance = 0.6f;

	public bool IsStable
	{
		get
		{
			return this._isStable;
		}
		set
		{
			this._isStable = value;
		}
	}

	/// <summary>
	/// Changed only through SetIsDead, which also updates the tint.
	/// </summary>
	public bool IsDead
	{
		get
		{
			return this._isDead;
		}
	}

	public bool IsGhost
	{
		get
		{
			return this._isGhost;
		}
	}

	public int ColIndex
	{
		get
		{
			return this._colIndex;
		}
		set
		{
			this._colIndex = value;
		}
	}

	public int RowIndex
	{
		get
		{
			return this._rowIndex;
		}
		set
		{
			this._rowIndex = value;
		}
	}

	public void SetIsDead(bool isDead)
	{
		this._isDead = isDead;
		if (this._isDead)
		{
			this.img.color = Color.red;
		}
		else
		{
			this.img.color = Color.white;
		}
	}

	/// <summary>
	/// Random.Range(int, int) excludes its upper bound, so the index always falls within sprsGhost.
	/// </summary>
	public void SetIsGhost(bool isGhost)
	{
		this._isGhost = isGhost;
		if (this._isGhost)
		{
			this._sprIndex = UnityEngine.Random.Range(0, this.sprsGhost.Count);
			this._isSprLightOn = (UnityEngine.Random.Range(0f, 1f) <= this._lightOnChance);
			this.img.sprite = this.sprsGhost[this._sprIndex];
		}
		else if (this._isSprLightOn)
		{
			this.img.sprite = this.sprsNormal_LightOn[this._sprIndex];
		}
		else
		{
			this.img.sprite = this.sprsNormal_LightOff[this._sprIndex];
		}
	}
}
