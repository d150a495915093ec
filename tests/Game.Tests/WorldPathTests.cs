using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game singletons")]
    public class WorldPathTests
    {
        /// <summary>Asks for a path as an agent does: a request, frames until it leaves the queue, then the path.</summary>
        static List<Vector3Int> FindPath(Vector3Int start, Vector3Int end, PathfindingPattern pattern = PathfindingPattern.PassAllDoorsNPC)
        {
            PathFinderFast pathFinder = WorldManager.instance.pathFinderScript;
            HashSet<FindPathRequest> requests = pathFinder.FindPath(start, end, pattern);
            do
            {
                PlayerLoopDriver.RunFrame(0.02f);
            }
            while (requests != null && !pathFinder.AllPathRequestsAreOutOfQueue(requests));
            return pathFinder.TryToGetPath(start, end, pattern, out Tuple<PathfindingMapType, int> _);
        }

        static void AssertWalk(List<Vector3Int> path, Vector3Int start, Vector3Int end)
        {
            Assert.NotNull(path);
            Assert.Equal(start, path[0]);
            Assert.Equal(end, path[path.Count - 1]);
            for (int i = 1; i < path.Count; i++)
            {
                Assert.Equal(1, Mathf.Abs(path[i].x - path[i - 1].x) + Mathf.Abs(path[i].y - path[i - 1].y));
                Assert.True(WorldManager.instance.mapData[path[i].x, path[i].y].IsNPCWalkable());
            }
        }

        [Fact]
        public void PathBetweenTwoCellsGoesAroundAWall()
        {
            using var scene = new WorldScene();
            WorldScene.NewGrassWorld(40, 20);
            // A wall across the map from the bottom edge up to y = 14 leaves a way round at the top.
            WallAsset wall = scene.Wall();
            for (int y = 0; y < 15; y++)
                wall.CreateInstanceOf(new Vector3Int(30, y, 0));

            var start = new Vector3Int(25, 2, 0);
            var end = new Vector3Int(35, 2, 0);
            List<Vector3Int> path = FindPath(start, end);
            AssertWalk(path, start, end);
            Assert.Contains(new Vector3Int(30, 15, 0), path);

            // From a cell that cannot be walked (an agent standing where a wall has begun), the path leads off it.
            var onWall = new Vector3Int(30, 2, 0);
            AssertWalk(FindPath(onWall, end), onWall, end);
        }

        [Fact]
        public void ASpiralSearchFromACornerReachesEveryCellOfTheMap()
        {
            using var scene = new WorldScene();
            WorldScene.NewGrassWorld(32, 16);
            var cells = new HashSet<Vector3Int>();
            GridObjectUtils.SearchWalkablePositionsInCircle(new Vector2Int(0, 0), cell => cells.Add(cell) || true, ignoreFriction: true);
            Assert.Equal(32 * 16, cells.Count);
        }

        [Fact]
        public void StoredPathAnswersTheWayBackUntilTheWorldChangesAndAWalledInCellHasNone()
        {
            using var scene = new WorldScene();
            WorldScene.NewGrassWorld(32, 32);
            var start = new Vector3Int(2, 2, 0);
            var end = new Vector3Int(10, 2, 0);
            List<Vector3Int> path = FindPath(start, end);
            AssertWalk(path, start, end);
            Assert.Equal(9, path.Count);

            // The way back comes from the stored path without a new request.
            Assert.Null(WorldManager.instance.pathFinderScript.FindPath(end, start, PathfindingPattern.PassAllDoorsNPC));
            List<Vector3Int> back = WorldManager.instance.pathFinderScript.TryToGetPath(end, start, PathfindingPattern.PassAllDoorsNPC, out Tuple<PathfindingMapType, int> _);
            AssertWalk(back, end, start);

            // Walls around the end: the stored path is dropped and no new one is found.
            WallAsset wall = scene.Wall();
            foreach (Vector3Int side in new[] { Vector3Int.left, Vector3Int.right, Vector3Int.up, Vector3Int.down })
                wall.CreateInstanceOf(end + side);
            PlayerLoopDriver.RunFrame(0.02f);
            Assert.Null(FindPath(start, end));
            Assert.True(WorldManager.instance.pathFinderScript.AllPathRequestsAreCalculated(
                new HashSet<FindPathRequest> { new FindPathRequest(start, end, PathfindingMapType.NPCPassAllDoors) }));
        }
    }
}
