/*
 * Stand-in for the game's session (not the game's code). Starting or loading a game creates every
 * GameComponent subclass through its (Game) constructor, as the game does, and calls FinalizeInit;
 * each tick advances TicksGame and calls GameComponentTick on every component. A game saves its
 * tick, its pawns and each component's ExposeData to one XML file, and loads it into a fresh game:
 * pawns first, components created anew, the three load passes, then FinalizeInit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using RimWorld;
using Verse;

namespace Verse
{
    public abstract class GameComponent : IExposable
    {
        public virtual void GameComponentTick() { }
        public virtual void FinalizeInit() { }
        public virtual void ExposeData() { }
    }

    public class Game
    {
        public readonly TickManager tickManager = new TickManager();
        public readonly Selector selector = new Selector();
        public readonly List<GameComponent> components = new List<GameComponent>();
        public List<Pawn> pawns = new List<Pawn>();

        public static Game StartNew()
        {
            var game = new Game();
            game.CreateComponents();
            game.FinalizeInit();
            return game;
        }

        public static Game Load(string name)
        {
            var game = new Game();
            game.CreateComponents();
            Scribe.LoadFromFile(SavePath(name), game.ExposeData, () => game.pawns);
            game.pawns ??= new List<Pawn>();
            game.FinalizeInit();
            return game;
        }

        public void Save(string name) => Scribe.SaveToFile(SavePath(name), "savegame", ExposeData);

        public void Spawn(Pawn pawn)
        {
            pawn.Spawned = true;
            if (!pawns.Contains(pawn)) pawns.Add(pawn);
        }

        private static string SavePath(string name) => Path.Combine(GenFilePaths.SavedGamesFolderPath, name + ".rws");

        private void CreateComponents()
        {
            Current.Game = this;
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types)
                {
                    if (t.IsAbstract || !t.IsSubclassOf(typeof(GameComponent))) continue;
                    ConstructorInfo ctor = t.GetConstructor(new[] { typeof(Game) });
                    if (ctor != null) components.Add((GameComponent)ctor.Invoke(new object[] { this }));
                }
            }
        }

        private void FinalizeInit()
        {
            foreach (GameComponent c in components) c.FinalizeInit();
        }

        private void ExposeData()
        {
            Scribe_Values.Look(ref tickManager.ticksGame, "ticksGame", 0);
            Scribe_Collections.Look(ref pawns, "pawns", LookMode.Deep);
            foreach (GameComponent c in components)
            {
                if (!Scribe.EnterNode(c.GetType().FullName)) continue;
                try { c.ExposeData(); }
                finally { Scribe.ExitNode(); }
            }
        }
    }

    public static class Current
    {
        public static Game Game;
    }

    public static class Find
    {
        public static TickManager TickManager => Current.Game?.tickManager;
        public static Selector Selector => Current.Game?.selector;
    }

    public class TickManager
    {
        public int ticksGame;

        public int TicksGame => ticksGame;

        public void DoSingleTick()
        {
            ticksGame++;
            foreach (GameComponent c in Current.Game.components) c.GameComponentTick();
        }
    }
}

namespace RimWorld
{
    public class Selector
    {
        private readonly List<object> selected = new List<object>();

        public List<object> SelectedObjects => selected;
        public int NumSelected => selected.Count;
        public object FirstSelectedObject => selected.Count > 0 ? selected[0] : null;

        public void Select(object obj)
        {
            if (!selected.Contains(obj)) selected.Add(obj);
        }

        public void ClearSelection() => selected.Clear();
    }

    public static class PawnsFinder
    {
        /// <summary>
        /// Spawned humanlike pawns of the player that are not slaves, and spawned prisoners of the
        /// colony.
        /// </summary>
        public static List<Pawn> AllMaps_FreeColonistsAndPrisonersSpawned =>
            Current.Game.pawns.Where(p => p.Spawned && !p.Dead && (p.IsPrisonerOfColony
                || (p.Faction == Faction.OfPlayer && p.RaceProps?.Humanlike == true && !p.IsSlaveOfColony))).ToList();
    }

    public static class GenDate
    {
        public const int TicksPerDay = 60000;
    }
}
