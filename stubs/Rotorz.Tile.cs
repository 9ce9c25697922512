// Stand-in for Rotorz.Tile, the tile system library: a plain grid of RowCount rows and ColumnCount columns of one
// CellSize, its top-left corner at the tile system's position, rows going down and columns right.
using System;
using UnityEngine;

namespace Rotorz.Tile
{
	public struct TileIndex
	{
		public int row;
		public int column;

		public TileIndex(int row, int column)
		{
			this.row = row;
			this.column = column;
		}
	}

	public class TileSystem : MonoBehaviour
	{
		public int RowCount;
		public int ColumnCount;
		public Vector3 CellSize;

		public TileIndex ClosestTileIndexFromRay(Ray ray)
		{
			var point = ray.origin + ray.direction * ((transform.position.z - ray.origin.z) / ray.direction.z) - transform.position;
			return new TileIndex(Closest(-point.y / CellSize.y, RowCount), Closest(point.x / CellSize.x, ColumnCount));
		}

		private static int Closest(float cell, int count)
		{
			return Math.Min(Math.Max((int)Math.Floor(cell), 0), count - 1);
		}

		public Vector3 WorldPositionFromTileIndex(TileIndex index)
		{
			return transform.position + new Vector3((index.column + 0.5f) * CellSize.x, -(index.row + 0.5f) * CellSize.y);
		}
	}
}
