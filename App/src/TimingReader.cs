/*
 * Holds a jagged grid of optional time spans: one row per keyframe of the given track and one cell
 * per stream of that keyframe, all starting as null. Write and Read stream every cell row by row
 * through BinaryExtensions without writing any dimensions, so data reads back correctly only into
 * a reader built from a track of the same shape. GetByteCount reports 8 bytes per cell, fixed at
 * construction. Equality compares that count, the row count and every cell, nulls included.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

internal sealed class TimingReader : ISerializable2
{
   private int byteCount;
   private TimeSpan?[][] cells;

   public TimingReader(ITimelineTrack track)
   {
      // Keyframes are enumerated once into a list, so the row count and the per-row stream counts
      // come from a single pass.
      var packages = track.GetKeyframes().ToList();
      cells = new TimeSpan?[packages.Count][];
      for (int i = 0; i < cells.Length; i++)
      {
         cells[i] = new TimeSpan?[packages[i].GetStreams().Count()];
         SetByteCount(GetByteCount() + cells[i].Length*8);
      }
   }

   public int GetByteCount()
   {
      return byteCount;
   }

   private void SetByteCount(int value)
   {
      byteCount = value;
   }

   public int GetRowCount()
   {
      return cells.Length;
   }

   public int GetColumnCount(int row)
   {
      return cells[row].Length;
   }

   public void SetCell(int row, int column, TimeSpan? value)
   {
      cells[row][column] = value;
   }

   public TimeSpan? GetCell(int row, int column)
   {
      return cells[row][column];
   }

   public void Read(BinaryReader reader)
   {
      foreach (var row in cells)
      {
         for (var i = 0; i < row.Length; i++)
         {
            // Overwrites cells in the same row-major order Write uses; the stream must hold one
            // value per cell.
            row[i] = BinaryExtensions.ReadNullableTimeSpan(reader);
         }
      }
   }

   public void Write(BinaryWriter writer)
   {
      foreach (var row in cells)
      {
         foreach (var val in row)
         {
            BinaryExtensions.WriteNullableTimeSpan(writer, val);
         }
      }
   }

   public override bool Equals(object obj)
   {
      TimingReader other;
      if ((other = obj as TimingReader) == null)
      {
         return false;
      }
      if (GetByteCount() != other.GetByteCount() || cells.Length != other.cells.Length)
      {
         return false;
      }
      for (var i = 0; i < cells.Length; i++)
      {
         for (var j = 0; j < cells[i].Length; j++)
         {
            var left = cells[i][j];
            var right = other.cells[i][j];
            // Two nulls are equal; a null and a value differ.
            if (left.HasValue != right.HasValue || left.HasValue && left.GetValueOrDefault() != right.GetValueOrDefault())
            {
               return false;
            }
         }
      }
      return true;
   }

   public override int GetHashCode()
   {
      var hash = 0;
      {
         foreach (var row in cells)
         {
            foreach (var value in row)
            {
               // XORs each cell's hash, with a null cell adding 0. Because XOR ignores order and
               // cancels pairs, two equal values in one grid contribute nothing.
               hash = hash ^ value.GetHashCode();
            }
         }
      }
      return hash;
   }
}
