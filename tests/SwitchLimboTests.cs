/*
 * Pins down the switch zone's behaviour from outside: each test builds a level with Rooms.Make,
 * steps it with Rooms.Step (Update then Render, 0.125 s a frame) and checks session flags, entity
 * positions and the draw calls of the last Render. The zone's delays default to one frame, so
 * frame counts follow from an attribute's seconds divided by 0.125; a moveDelay of 1 gives an
 * eight-frame move. Shells stand in rows ten pixels apart, so a position reads back as a slot
 * number.
 */
using System;
using System.IO;
using System.Linq;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.limboObjects;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;
using static LimboTests.Rooms;

namespace LimboTests
{
    public class SwitchLimboTests
    {
        /// <summary>
        /// Shells at x = 0, 10, 20, … on y = 4, so slot n is at x = 10n.
        /// </summary>
        private static Shell[] Row(int count)
        {
            return Enumerable.Range(0, count).Select(i => new Shell(i * 10, 4)).ToArray();
        }

        [Fact]
        public void RegisteringTheModuleGivesItItsOwnTypes()
        {
            // The module's static Settings, Session and SaveData are expected to be of the types
            // Register created from its declared types.
            Everest.Register(new limboObjectsModule());

            Assert.IsType<limboObjectsModuleSettings>(limboObjectsModule.Settings);
            Assert.IsType<limboObjectsModuleSession>(limboObjectsModule.Session);
            Assert.IsType<limboObjectsModuleSaveData>(limboObjectsModule.SaveData);
        }

        [Fact]
        public void AutoStartedZoneShufflesShuffleCountTimesThenCompletes()
        {
            var shells = Row(4);
            var start = Positions(shells);
            var level = Make("a-00", Zone(40, 16, ("shuffleCount", 3), ("onEachShuffleFlag", "each"), ("completedFlag", "done")), shells);

            // A frame of delay and highlight, one to start the move and one to make it.
            Step(level, 1);
            Assert.Contains(Draw.Calls, c => c.What == "HollowRect");
            Step(level, 2);
            Assert.True(level.Session.GetFlag("each"));
            Assert.False(level.Session.GetFlag("done"));

            // Each later shuffle takes a frame of delay, one to start and one to move.
            Step(level, 5);
            // Shuffles two and three need 3 + 3 = 6 frames, so after 5 the sequence is one frame
            // short of done.
            Assert.False(level.Session.GetFlag("done"));
            Step(level, 1);
            Assert.True(level.Session.GetFlag("done"));
            // Shuffling only permutes the shells among their starting slots, so the sorted
            // positions match.
            Assert.Equal(start.OrderBy(p => p.X), Positions(shells).OrderBy(p => p.X));
        }

        [Fact]
        public void PairsSwapOnlyWithinTheirPairAndLeaveAnOddLastInPlace()
        {
            var shells = Row(5);
            var level = Make("a-00", Zone(50, 16, ("algorithm", "Pairs"), ("shuffleCount", 4)), shells);

            // Four Pairs shuffles at three frames each: 12 frames finish them all.
            Step(level, 12);

            // Slots 0-1 and 2-3 each keep their two shells in some order, and the fifth shell,
            // with no partner, stays at x = 40.
            Assert.Equal(new[] { 0f, 10f }, new[] { shells[0].X, shells[1].X }.OrderBy(x => x));
            Assert.Equal(new[] { 20f, 30f }, new[] { shells[2].X, shells[3].X }.OrderBy(x => x));
            Assert.Equal(40f, shells[4].X);
        }

        [Fact]
        public void LimboMovesEightToOneOfItsPatternsAndOtherCountsToAPermutation()
        {
            int[][] patterns =
            {
                new[] { 2, 0, 3, 1, 6, 4, 7, 5 },
                new[] { 1, 3, 0, 5, 2, 7, 4, 6 },
                new[] { 2, 0, 4, 1, 6, 3, 7, 5 },
                new[] { 7, 6, 5, 4, 3, 2, 1, 0 },
                new[] { 2, 3, 0, 1, 6, 7, 4, 5 },
                new[] { 5, 4, 7, 6, 1, 0, 3, 2 }
            };
            var eight = Row(8);
            var three = Row(3);
            var level = Make("a-00", Zone(80, 16, ("algorithm", "Limbo"), ("shuffleCount", 1)), eight);
            var small = Make("a-00", Zone(30, 16, ("algorithm", "Limbo"), ("shuffleCount", 1)), three);

            Step(level, 3);
            Step(small, 3);

            // x / 10 turns each final position into a slot index to compare with the patterns;
            // three shells have no pattern and only need to end on their own three slots.
            var slots = eight.Select(s => (int)s.X / 10).ToArray();
            Assert.Contains(patterns, p => p.SequenceEqual(slots));
            Assert.Equal(new[] { 0f, 10f, 20f }, three.Select(s => s.X).OrderBy(x => x));
        }

        [Theory]
        [InlineData("Linear", 0.25)]
        [InlineData("SineInOut", 0.14644660940672624)] // (1 - cos(pi / 4)) / 2
        public void PartwayThroughAMoveEachEntityStandsAtTheEasedFraction(string easing, double fraction)
        {
            var shells = Row(8);
            // moveDelay 1 at 0.125 s a frame makes an eight-frame move, so two frames in is 2 / 8
            // = 0.25 of it before easing.
            var level = Make("a-00", Zone(80, 16, ("algorithm", "Limbo"), ("easingType", easing), ("moveDelay", 1f), ("shuffleCount", 1)), shells);
            var start = Positions(shells);

            // The move starts on frame 2; two frames later it is a quarter of the way.
            Step(level, 4);
            var partway = Positions(shells);
            // Six more frames reach frame 10, eight after the move began, so the shells stand at
            // their end slots.
            Step(level, 6);

            for (int i = 0; i < shells.Length; i++)
            {
                // Every eight-shell pattern in the test above has no fixed slot, so each shell
                // must have left its start.
                Assert.NotEqual(start[i], shells[i].Position);
                // The partway X must equal the start plus the eased fraction of the whole
                // displacement, to three decimals.
                Assert.Equal(start[i].X + (shells[i].X - start[i].X) * fraction, partway[i].X, 3);
            }
        }

        [Theory]
        [InlineData("", "", 0)]
        [InlineData("LimboTests.Shell", "", 10)]
        [InlineData("", "LimboTests.Pebble", 10)]
        [InlineData("LimboTests.Shell, LimboTests.Pebble", "LimboTests.Pebble", 10)]
        public void ListsPickByFullTypeNameAndTheBlacklistWins(string white, string black, float highlightedX)
        {
            var outside = new Shell(-30, 0);
            var bare = new Entity(new Vector2(30, 0));
            // The shell left of the zone and the bare entity, which has no collider, are never
            // picked. With no lists the pebble at x 0 gets the first highlight; any list that
            // leaves it out moves the highlight to the shell at x 10.
            var level = Make("a-00", Zone(40, 20, ("whiteListIds", white), ("blackListIds", black), ("shuffleCount", 1)), outside, bare, new Pebble(0, 8), new Shell(10, 8), new Shell(20, 8));

            Step(level, 1);
            Assert.Equal(new Vector2(highlightedX, 8), Draw.Calls.First(c => c.What == "HollowRect").Position);

            Step(level, 2);
            Assert.Equal(new Vector2(-30, 0), outside.Position);
            Assert.Equal(new Vector2(30, 0), bare.Position);
        }

        [Fact]
        public void StartFlagStartsTheSequenceAndStartsItAgainWhileOn()
        {
            // Until go is set, five frames pass with no highlight drawn and no completion.
            var level = Make("a-00", Zone(20, 16, ("startFlag", "go"), ("completedFlag", "done"), ("shuffleCount", 1)), new Shell(0, 4), new Shell(10, 4));

            Step(level, 5);
            Assert.False(level.Session.GetFlag("done"));
            Assert.DoesNotContain(Draw.Calls, c => c.What == "HollowRect");

            level.Session.SetFlag("go");
            Step(level, 3);
            Assert.True(level.Session.GetFlag("done"));

            // With go still on, clearing done lets the whole sequence run again and set it once
            // more.
            level.Session.SetFlag("done", false);
            Step(level, 3);
            Assert.True(level.Session.GetFlag("done"));
        }

        [Fact]
        public void StopFlagStopsPartwayThroughAMoveWithoutCompleting()
        {
            var shells = Row(8);
            // Each move takes eight frames (moveDelay 1), so four frames in the shells are
            // mid-move.
            var level = Make("a-00", Zone(80, 16, ("algorithm", "Limbo"), ("moveDelay", 1f), ("stopFlag", "halt"), ("completedFlag", "done")), shells);
            var slots = Positions(shells);

            Step(level, 4);
            level.Session.SetFlag("halt");
            Step(level, 1);
            var stopped = Positions(shells);
            Step(level, 20);

            // Twenty more frames change nothing, every shell rests between slots, and done is
            // never set.
            Assert.Equal(stopped, Positions(shells));
            Assert.All(stopped, p => Assert.DoesNotContain(p, slots));
            Assert.False(level.Session.GetFlag("done"));
        }

        [Fact]
        public void HighlightDrawsThreeWideningBordersAndAFillAroundTheCorrectIndexInSortedOrder()
        {
            // Sorted by Y, then X: (10, 2), (20, 2), (0, 10).
            var target = new Shell(0, 10);
            // correctIndex 2 picks the third entity in sorted order, the target at (0, 10), though
            // it was added second.
            var level = Make("a-00", Zone(40, 20, ("correctIndex", 2)), new Shell(20, 2), target, new Shell(10, 2));

            Step(level, 1);

            var highlight = Draw.Calls.Where(c => c.What == "HollowRect" || c.What == "Rect").ToList();
            Assert.Equal(4, highlight.Count);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal("HollowRect", highlight[i].What);
                // Border i grows by one pixel on each side: at (-i, 10 - i) with size 8 + 2i, e.g.
                // the third at (-2, 8) covering 12 by 12.
                Assert.Equal(new Vector2(-i, 10 - i), highlight[i].Position);
                Assert.Equal(new Vector2(8 + 2 * i, 8 + 2 * i), highlight[i].Size);
            }
            // The fill covers exactly the target's hitbox; its colour is taken from the call
            // itself, so only shape and place are checked.
            Assert.Equal(new DrawCall("Rect", new Vector2(0, 10), new Vector2(8, 8), Vector2.One, highlight[3].Color), highlight[3]);
        }

        [Fact]
        public void EditorRoomDrawsTheNineSliceBorderWithTheLastTileSqueezed()
        {
            // The positions below imply 8-pixel pieces: the right and bottom corners sit at 16 +
            // 20 - 8 = 28 and 8 + 20 - 8 = 20.
            GFX.Game = Atlas.FromDirectory(Path.Combine(AppContext.BaseDirectory, "Graphics", "Atlases", "Gameplay"));
            var zone = Zone(20, 20, ("autoStart", false));
            zone.Position = new Vector2(16, 8);
            // This pairing of map and room draws the border; the theory below shows that changing
            // either one draws nothing.
            var level = Make("Celeste/lvl_editor", "lvl_editor-a", zone);

            Step(level, 1);

            DrawCall Piece(int n) => Assert.Single(Draw.Calls, c => c.What == "objects/limboObjects/switchLimbo/area" + n);
            Assert.Equal(new Vector2(16, 8), Piece(1).Position);
            Assert.Equal(new Vector2(28, 8), Piece(3).Position);
            Assert.Equal(new Vector2(16, 20), Piece(7).Position);
            Assert.Equal(new Vector2(28, 20), Piece(9).Position);
            // Between the corners only 20 - 16 = 4 pixels remain, so a single edge piece at x 24
            // is squeezed to scale 0.5 across, and the centre is squeezed to 0.5 both ways.
            Assert.Equal(new Vector2(24, 8), Piece(2).Position);
            Assert.Equal(new Vector2(0.5f, 1f), Piece(2).Scale);
            Assert.Equal(new Vector2(0.5f, 0.5f), Piece(5).Scale);
        }

        [Theory]
        [InlineData("Celeste/lvl_editor", "a-00")]
        [InlineData("OtherSet/lvl_editor", "lvl_editor-a")]
        public void RoomOutsideTheEditorDrawsNoBorder(string sid, string room)
        {
            var level = Make(sid, room, Zone(20, 20, ("autoStart", false)));

            Step(level, 1);

            // With auto start off and no entities, nothing at all is recorded.
            Assert.Empty(Draw.Calls);
        }

        [Fact]
        public void ZoneWithFewerThanTwoEntitiesCompletesAtOnce()
        {
            var shell = new Shell(4, 4);
            var level = Make("a-00", Zone(20, 16, ("completedFlag", "done")), shell);

            // A single shell is never moved, and done is set within two frames.
            Step(level, 2);

            Assert.True(level.Session.GetFlag("done"));
            Assert.Equal(new Vector2(4, 4), shell.Position);
        }

        [Fact]
        public void ShuffleCountZeroGoesOnUntilStopFlag()
        {
            var level = Make("a-00", Zone(20, 16, ("shuffleCount", 0), ("onEachShuffleFlag", "each"), ("stopFlag", "halt"), ("completedFlag", "done")), Row(2));

            // Thirty frames is ten three-frame shuffles; clearing each and seeing it return shows
            // shuffling still runs.
            Step(level, 30);
            level.Session.SetFlag("each", false);
            Step(level, 3);
            Assert.True(level.Session.GetFlag("each"));

            level.Session.SetFlag("halt");
            level.Session.SetFlag("each", false);
            // Once halt is on, ten frames set neither each nor done.
            Step(level, 10);
            Assert.False(level.Session.GetFlag("each"));
            Assert.False(level.Session.GetFlag("done"));
        }
    }
}
