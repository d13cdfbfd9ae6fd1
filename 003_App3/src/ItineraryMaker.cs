/*
 * Finds ski itineraries between two paths of the current map and picks one by difficulty.
 * GetItinerary asks CalcolaPercorso for every route, and CalcolaPercorso seeds a depth-first
 * search in ComputeNextStep over junctions and their outgoing paths. The routes are then sorted by
 * length, scored by piste colour and chosen by the requested level. Results collect in lists owned
 * by the singleton, so the list returned is the same object that the next search clears and
 * refills.
 */
using App3.Domain;
using System;
using System.Collections.Generic;
using System.Linq;

namespace App3
{
    public class ItineraryMaker
    {
        public enum DIFFICULTY_LEVEL
        {
            RELAX,
            EASY, 
            MEDIUM,
            HARD
        }
        #region "Singleton"
        private static ItineraryMaker instance = null;
        private static readonly object padlock = new object();

        /// <summary>
        /// Creation and every read happen under the lock, so concurrent callers get one shared
        /// instance.
        /// </summary>
        public static ItineraryMaker Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new ItineraryMaker();
                    }
                    return instance;
                }
            }
        }
        
        #endregion

        List<List<Raccordo>> listaPercorsi;
        List<List<Path>> listaPercorsiPaths;

        private ItineraryMaker()
        {
            listaPercorsi = new List<List<Raccordo>>();
            listaPercorsiPaths = new List<List<Path>>();
        }

        #region "TIPI STRUTTURE INTERNI SINGLETON"
        /// <summary>
        /// Pairs a route with its average difficulty score for ordering.
        /// </summary>
        private struct PathAndDifficulty
        {
            public List<Path> lp;
            public float difficulty;
        }
        #endregion

        #region "METODI E FUNZIONI PUBBLICI DEL SINGLETON"
        public List<Path> GetItinerary(Path startingPath, Path endingPath, DIFFICULTY_LEVEL level)
        {
            var ListaPercorsiAll = CalcolaPercorso(startingPath, endingPath);

            // Sorting by length first means that among ties the shorter route comes first, both in
            // the stable OrderBy and in the lift-count check.
            bubblesort(ListaPercorsiAll);


            List<PathAndDifficulty> list = new List<PathAndDifficulty>();

            int maxImpianti = -1;
            List<Path> mostLifts = null;

            foreach (var p in ListaPercorsiAll)
            {
                var numB = p.Count(path => path.GetTipoPercorso() == Percorso.PISTABLUE);
                var numR = p.Count(path => path.GetTipoPercorso() == Percorso.PISTAROSSA);
                var numN = p.Count(path => path.GetTipoPercorso() == Percorso.PISTANERA);
                var numImpianti = p.Count(path => path.GetTipoPercorso() == Percorso.FUNIVIA || path.GetTipoPercorso() == Percorso.SEGGIOVIA || path.GetTipoPercorso() == Percorso.SKYLIFT);

                // Weighted average over pistes only, with blue 1, red 5 and black 40. Example: 2
                // blue, 1 red and 1 black give (2 + 5 + 40) / 4 = 11.75. Lifts are excluded, and a
                // route with no pistes divides 0 by 0 and scores NaN.
                list.Add(new PathAndDifficulty() { lp=p,difficulty = ((numB*(float)1) + (numR* (float)5) + (numN*(float)40))/(numB+numR+numN ) });
                // The strict comparison keeps the first route that reaches the maximum.
                if(numImpianti > maxImpianti)
                {
                    maxImpianti = numImpianti;
                    mostLifts = p;
                }
            }
            var byDifficulty = list.OrderBy(item => item.difficulty).ToList();

            // With no route between the two junctions, every level returns null.
            if (byDifficulty.Count == 0)
                return null;

            switch (level)
            {
                case DIFFICULTY_LEVEL.EASY:
                    return byDifficulty[0].lp;
                case DIFFICULTY_LEVEL.MEDIUM:
                    // Takes the upper middle for even counts: 4 routes give index 2.
                    return byDifficulty[byDifficulty.Count / 2].lp;
                case DIFFICULTY_LEVEL.HARD:
                    return byDifficulty[byDifficulty.Count - 1].lp;
                case DIFFICULTY_LEVEL.RELAX:
                    return mostLifts;
                default:
                    return null;


            }
        }
        #endregion

        #region "METODI E FUNZIONI PRIVATI DEL SINGLETON"

        private void bubblesort(List<List<Path>> list)
        {
            // Sorts ascending by number of paths; swapping only on a strict greater-than keeps
            // equal-length routes in search order.
            if (list.Count > 1)
            {
                List<Path> lTemp;
                for (int j = 0; j < list.Count; j++)
                    for (int h = 0; h < list.Count - j - 1; h++)
                    {
                        if (list[h].Count > list[h + 1].Count)
                        {
                            lTemp = list[h];
                            list[h] = list[h + 1];
                            list[h + 1] = lTemp;
                        }
                    }
            }
        }

        private List<List<Path>> CalcolaPercorso(Path pathStart, Path pathEnd)
        {
            listaPercorsi.Clear();
            listaPercorsiPaths.Clear();

            Raccordo startR = pathStart.getStartRaccordo();
            var map = Map.ActualMap;
            var remR = map.GetRaccs();
            // The route ends at the junction where the ending path starts, so the ending path
            // itself is not part of the result.
            Raccordo endR = pathEnd.getStartRaccordo();
            List<Raccordo> Percorso = new List<Raccordo>();
            List<Path> PercorsoPaths = new List<Path>();
            List<Raccordo> remainigRacc = new List<Raccordo>();
            // This working copy of the map's junctions tracks which ones may still be visited;
            // removing the start stops any route from looping back to it.
            for (int i = 0; i < remR.Count; i++)
                remainigRacc.Add(remR[i]);

            Percorso.Add(startR);
            remainigRacc.Remove(startR);

            ComputeNextStep(remainigRacc, Percorso, endR, PercorsoPaths);

            return listaPercorsiPaths;
        }

        /// <summary>
        /// Stores each complete route that reaches the target. Every branch gets its own copies of
        /// the route and of the remaining junctions, so sibling branches never see each other's
        /// steps. Visited junctions are removed, so only routes without repeated junctions are
        /// found, and their number can grow quickly with the map.
        /// </summary>
        void ComputeNextStep(List<Raccordo> remainigRacc, List<Raccordo> Percorso, Raccordo endR, List<Path> PercorsoPath)
        {
            var currentRaccordo = Percorso[Percorso.Count - 1];
            //Condizione finale
            if (endR == currentRaccordo)
            {
                listaPercorsi.Add(Percorso);
                listaPercorsiPaths.Add(PercorsoPath);
                return;

            }

            for (int i = 0; i < currentRaccordo.StartingPaths.Count; i++)
            {
                var startpath = currentRaccordo.StartingPaths[i];
                var EndR = startpath.getEndRaccordo();

                //è già stato aggiunto nel percorso
                bool found = false;
                // Skips paths that lead to a junction already on the route or absent from the
                // map's list.
                for (int j = 0; j < remainigRacc.Count; j++)
                {
                    if (EndR == remainigRacc[j])
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                    continue;



                var nPercorso = Percorso.ToList();
                var nPercorsoPaths = PercorsoPath.ToList();


                nPercorso.Add(EndR);
                nPercorsoPaths.Add(startpath);


                var nRemR = remainigRacc.ToList();
                nRemR.Remove(EndR);
                ComputeNextStep(nRemR, nPercorso, endR, nPercorsoPaths);

            }

        }
        #endregion

    }
}
