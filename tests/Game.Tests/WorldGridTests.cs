using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class WorldGridTests
    {
        [Fact]
        public void CellsWithinDistanceAreTheRingBetweenTheInnerAndOuterSquare()
        {
            var cells = new HashSet<Vector2Int>();
            // Distances 8 to 16 world cells around (40, 40), in cells of 4: inner square 8..12,
            // outer square 6..14.
            GridUtils.GetAllCellsWithinDistance(new Vector3Int(40, 40, 0), new Vector2Int(8, 16), 4, 100, 100, cell => cells.Add(cell));
            for (int x = 6; x <= 14; x++)
                for (int y = 6; y <= 14; y++)
                    Assert.Equal(x <= 8 || x >= 12 || y <= 8 || y >= 12, cells.Contains(new Vector2Int(x, y)));
            Assert.Equal(81 - 9, cells.Count);

            // By the map edge the squares are cut off at the first and last cell.
            cells.Clear();
            GridUtils.GetAllCellsWithinDistance(new Vector3Int(0, 0, 0), new Vector2Int(8, 16), 4, 3, 100, cell => cells.Add(cell));
            Assert.DoesNotContain(cells, cell => cell.x < 0 || cell.x > 2 || cell.y < 0);
        }
    }
}
