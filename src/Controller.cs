/*
 * Runs the whole game and its content store from one static class around a single user record,
 * `userData`, which is kept as JSON in user.json. `GetFirstPage` loads that record or builds it in
 * the background from the bundled base package; `Init` then prepares the UI effects. In play,
 * `Play` checks a tap on the 12-image grid and updates the word counters, the score, the puzzle
 * pieces and the badges; `NextWord` then fills a new grid. Collecting enough pieces unlocks a
 * phrase puzzle, and solving it raises the level, up to the end state 11. The second half reads a
 * product list from the server, downloads .tgz packages, unpacks them and parses their CSV files
 * into words and phrases. Most state changes end with `SaveUserData`, which rewrites the whole
 * record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using SharpCompress.Readers;
using System.Net.Http.Headers;
using Plugin.InAppBilling;
using System.Security.Cryptography;


namespace CalteRo
{
    public static class Controller
    {
        /// <summary>
        /// The persisted record behind every getter here: level, score, words, phrases, products,
        /// badges, language and the current grid. It is replaced wholesale by `LoadUserData` and by
        /// first-run setup.
        /// </summary>
        private static BattaData userData;

        /// <summary>
        /// The word the player must find in the grid. It is not saved; `GetImgList` restores it
        /// from `userData.CurrentWordId`, and `NextWord` picks a new one.
        /// </summary>
        private static BattaWord CurrentWord;
        /// <summary>
        /// Rotating image effect shown when the correct-answer streak reaches a new best multiple
        /// of 5; built in `Init`.
        /// </summary>
        private static GameBling Kopplabunz;
        /// <summary>
        /// Shaking image effect shown each time a puzzle piece is earned; built in `Init`.
        /// </summary>
        private static GameBling PuzzleBling;
        /// <summary>
        /// Progress value read by the loading UI. `DownloadFile` fills 0 to 0.5, `ImportPackage`
        /// fills 0.5 to 0.99, and the end of a download, import or restore sets 1.0.
        /// </summary>
        private static double loadingProgress;

        /// <summary>
        /// Texts cycled through by `GoBlingBling`, one after another from a random start.
        /// </summary>
        public static readonly string[] Blings =
        {
            "gutt", "richteg", "genee", "gënschteg", "léif", "dajee",
            "bravo", "an dan?", "mei, o mei", "maach et gudd", "hopp", "lett’s hopp",
            "hurra", "groussaarteg", "super", "ganz schéin", "prächteg",
            "fantastesch", "ongewéinlech", "youpi", "wouaw", "tadaa",
            "nach", "nach eng Kéier", "felicitatioun", "formidabel", "fuurchtbar",
            "kolossal", "brillant", "wonnerschéin", "wonnerbar",
        };

        /// <summary>
        /// Index of the last text shown from `Blings`; `Init` sets a random start.
        /// </summary>
        private static int CurrentBling = 0;
        /// <summary>
        /// Sum of score deltas since the last text effect. It lives only in memory, so it starts at
        /// 0 on each launch.
        /// </summary>
        private static int SinceLastBling = 0;

        /// <summary>
        /// Returns the first page to show. On a first run it returns a loading page and does the
        /// setup on a background task; otherwise it goes straight to the game page.
        /// </summary>
        public static Page GetFirstPage()
        {
            // A missing or unreadable user.json leaves a fresh `BattaData`, so the check below
            // works either way.
            LoadUserData();
        
            // `isInitialized` is set only after the base package is imported and saved, so a run
            // cut off during setup starts over on the next launch.
            if (!userData.isInitialized)
            {
                // Drops anything partly loaded and starts setup from an empty record.
                userData = new BattaData();
                Task.Factory.StartNew(() =>
                {
                    LoadBasePackage();
                    ActivateLanguage(userData.CurrentHelpLanguage); // Load french FR
                    // Runs only after the base words and the FR language exist in the record.
                    new Migrate(userData);
                    userData.isInitialized = true;
                    SaveUserData();
                });
                // The loading page presumably polls `GetLoadingProgress`, which reaches 1.0 when
                // the base import finishes.
                return new LoadingPage(false);
            }

            return new GamePage();
        }

        /// <summary>
        /// Path of a file in the bundled "Files" folder under the base path; used for the packaged
        /// base.tgz.
        /// </summary>
        public static string GetOSPath(string fileName)
        {
            return Path.Combine(Constants.BasePath, "Files", fileName);
        }

        /// <summary>
        /// Clears the progress held in `userData` and starts a fresh grid. `NextWord` must run
        /// before the save so that the stored grid matches the reset state.
        /// </summary>
        public static void ResetScores()
        {
            userData.ResetScores();
            NextWord();
            SaveUserData();
        }

        /// <summary>
        /// Builds the path of a UI image in the Img folder, e.g. "end" becomes Img/end.png.
        /// </summary>
        public static string GetUIImg(string imgName)
        {
            return Path.Combine(Constants.BasePath, "Img/" + imgName + ".png");
        }

        /// <summary>
        /// Must run after `userData` is loaded, because it reads `userData.Level`.
        /// </summary>
        public static void Init()
        {
            Kopplabunz = new GameBling { isImg = true, isRotating = true, data = GetUIImg("Kopplabunz") };
            PuzzleBling = new GameBling { isImg = true, isShaking = true, data = Path.Combine(Constants.BasePath, "Img/Puzzle.png") };
            // `rand.Next()` is non-negative, so the modulo gives a valid start index into
            // `Blings`.
            CurrentBling = rand.Next() % Blings.Length;

            // Level 11 is the finished-game state; opening the app again after finishing resets
            // the scores.
            if (userData.Level > 10)
            {
                ResetScores();
            }

            GamePage.Refresh();
        }

        /// <summary>
        /// Any failure while reading or parsing (missing file, bad JSON) leaves an empty
        /// `BattaData`, so callers do not need to handle a null record.
        /// </summary>
        private static void LoadUserData()
        {
            try
            {
                var text = File.ReadAllText(Path.Combine(Constants.BasePath, "user.json"));
                userData = JsonConvert.DeserializeObject<BattaData>(text);
            }
            catch
            {
                userData = new BattaData();
            }
        }

        /// <summary>
        /// Caps the displayed level at 10, so the end state 11 still shows as level 10.
        /// </summary>
        public static int GetLevel()
        {
            if (userData.Level > 10) 
            {
                return 10;
            }
            return userData.Level;
        }

        public static int GetScore()
        {
            return userData.Score;
        }

        /// <summary>
        /// Number of words in the phrase that unlocks the next level; this is the count of puzzle
        /// pieces needed.
        /// </summary>
        private static int GetTotalPuzzleWords()
        {
            // At the end state, returns 1 so that callers dividing by this value still get a
            // finite result.
            if (userData.Level == 11)
            {
                return 1;
            }

            // Phrases for the next level are chosen round-robin by `CurrentPuzzlePhrase`. For
            // example, with 3 phrases for level 4 and `CurrentPuzzlePhrase` = 7, the index is 7 %
            // 3 = 1. With no phrase for that level, the modulo by 0 throws.
            var index = userData.CurrentPuzzlePhrase % userData.phrases.Where(t => t.Level == userData.Level + 1).Count();

            // Sorting by the per-phrase `RandomVariant` keeps the same order between calls, so
            // this count refers to the same phrase as `GetPuzzleWords`.
            return userData.phrases.Where(t => t.Level == userData.Level + 1)
                                   .OrderBy(t => t.RandomVariant)
                                   .ElementAt(index)
                                   .Words.Count;
        }

        /// <summary>
        /// Returns the words of the current unlock phrase, chosen the same way as in
        /// `GetTotalPuzzleWords`, either in order or shuffled for display.
        /// </summary>
        public static List<string> GetPuzzleWords(bool scrambled)
        {
            var sameLevelPhrases = userData.phrases.Where(t => t.Level == userData.Level + 1);
            var index = userData.CurrentPuzzlePhrase % sameLevelPhrases.Count();

            var phrases = sameLevelPhrases.OrderBy(t => t.RandomVariant)
                                   .ElementAt(index)
                                   .Words;

            if (!scrambled)
            {
                return phrases;
            }
            // Shuffles by giving each word a random key and sorting on it. Duplicate words stay,
            // so the shuffle keeps the word count.
            return phrases
                    .Select(t => new Tuple<int, string>(rand.Next(), t))
                    .OrderBy(t => t.Item1)
                    .Select(t => t.Item2)
                    .ToList();
        }

        /// <summary>
        /// Checks the player's word order against the phrase. Right raises the level; wrong moves
        /// on to the next phrase.
        /// </summary>
        public static void PlayPuzzle(List<string> solution)
        {
            // Pieces and the piece counter reset before the check, so a failed attempt also means
            // collecting all pieces again.
            userData.SinceLastPiece = 0;
            userData.PuzzelPieces = 0;

            bool isRight = true;

            var phraseSolution = GetPuzzleWords(false);

            // A different word count is wrong at once; otherwise words are compared position by
            // position, stopping at the first mismatch.
            if (phraseSolution.Count != solution.Count)
            {
                isRight = false;
            }
            else
            {
                for (int i = 0; i < solution.Count && isRight; i++)
                {
                    if (solution[i] != phraseSolution[i])
                    {
                        isRight = false;
                    }
                }
            }

            if (isRight)
            {
                IncreaseLevel();
            }
            else
            {
                // Moves the round-robin in `GetPuzzleWords` to the next phrase of the same level
                // for the next attempt.
                userData.CurrentPuzzlePhrase++;
                var popup = new GamePopup
                {
                    messageTop = "Nee!\n" + string.Join(" ", phraseSolution)
                };
                GamePage.ShowPopup(popup);
            }

            GamePage.Refresh();
            SaveUserData();
        }

        /// <summary>
        /// Path of a family badge image. Accented e's are folded in the whole path, so a family
        /// "Kéis" gives Img/FKeis.png.
        /// </summary>
        public static string GetBadge(string family)
        {
            var name = "F" + family;
            var path = Path.Combine(Constants.BasePath, "Img");
            var fullpath = Path.Combine(path, name + ".png");

            return fullpath.Replace("ë", "e").Replace("é", "e");
        }

        /// <summary>
        /// Level badge path such as Img/L3.png, or Img/L3off.png when inactive. Levels outside
        /// 1..10 give null.
        /// </summary>
        public static string GetLevelBadge(int level, bool active = true)
        {
            if (level < 1 || level > 10)
                return null;

            string name = "L" + level.ToString();
            if (!active)
                name += "off";

            var path = Path.Combine(Constants.BasePath, "Img");
            return Path.Combine(path, name + ".png");
        }

        /// <summary>
        /// Raises the level by one. Levels 1..10 get a shareable badge popup; reaching 11 ends the
        /// game and offers a restart through `FinalRestart`.
        /// </summary>
        private static void IncreaseLevel()
        {
            userData.Level += 1;
            GamePopup popup;

            if (userData.Level < 11)
            {
                popup = new GamePopup
                {
                    messageTop = "Tadaa!",
                    badge = GetLevelBadge(userData.Level),
                    messageBottom = "Level " + userData.Level.ToString(),
                    isSharable = true,
                    FBText = "Tadaa! Level " + userData.Level.ToString(),
                    FBCaption = "Level " + userData.Level.ToString(),
                };
            }
            else
            {
                popup = new GamePopup
                {
                    messageTop = "D'Spill ass färdeg",
                    badge = GetUIImg("end"),
                    messageBottom = "Nach eng Keier ?",
                    button1 = "Erem Spillen",
                    action1 = FinalRestart
                };
            }
            // A fresh grid is built before the popup is shown, so the game behind the popup is
            // already the next round.
            NextWord();
            GamePage.ShowPopup(popup);
        }

        /// <summary>
        /// Button action of the end-game popup; `ResetScores` saves, and the page is redrawn.
        /// </summary>
        private static void FinalRestart()
        {
            ResetScores();

            GamePage.Refresh();
        }


        private static void FinalContinue()
        {
        }


        /// <summary>
        /// Puzzle bar fill: pieces divided by the phrase's word count, capped at 1. For example, 3
        /// pieces for a 6-word phrase gives 0.5.
        /// </summary>
        public static double GetProgress()
        {
            if(userData.Level == 11)
            {
                return 1.0;
            }
            return Math.Min(1.0, userData.PuzzelPieces * 1.0 / GetTotalPuzzleWords());
        }

        /// <summary>
        /// True once all pieces for the current phrase are collected. It is false after level 10,
        /// because no phrase remains.
        /// </summary>
        public static bool MustPlayPuzzle()
        {
            if (userData.Level > 10)
            {
                return false;
            }
            return userData.PuzzelPieces >= GetTotalPuzzleWords();
        }

        /// <summary>
        /// Fills the puzzle pieces at once and sets the counter so that the next full-score answer
        /// (199 + 5 &gt; 200) adds another piece.
        /// </summary>
        public static void Cheat()
        {
            userData.PuzzelPieces = GetTotalPuzzleWords();
            userData.SinceLastPiece = 199;
        }

        /// <summary>
        /// Goes to level 9 and then calls `IncreaseLevel`, so the player lands on level 10 with an
        /// empty puzzle.
        /// </summary>
        public static void CheatTen()
        {
            userData.Level = 9;
            userData.PuzzelPieces = 0;
            userData.SinceLastPiece = 0;
            IncreaseLevel();
        }

        /// <summary>
        /// Sets level 10 so that `IncreaseLevel` reaches 11 and shows the end-game popup.
        /// </summary>
        public static void CheatEnd()
        {
            userData.Level = 10;
            IncreaseLevel();
        }

        /// <summary>
        /// One more full-score answer pushes `SinceLastPiece` over 200 and gives a puzzle piece.
        /// </summary>
        public static void CheatPuzzle()
        {
            userData.SinceLastPiece = 199;
        }

        /// <summary>
        /// Lists families with their completion. Earned badges come first with 1.0, then locked
        /// families sorted by name.
        /// </summary>
        public static List<Tuple<string, double>> GetFamilyProgress()
        {
            var allLockedFamilies = userData.words.Select(t => t.Family).Distinct().Where(t => !string.IsNullOrWhiteSpace(t)).OrderBy(t => t).Where(t => !userData.badges.Contains(t));
            var result = new List<Tuple<string, double>>();
            result.AddRange(userData.badges.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => new Tuple<string, double>(t, 1)));

            foreach (var family in allLockedFamilies)
            {
                // Words answered right at least twice in a row count fully.
                var count = userData.words.Where(t => t.Family == family && t.MaxConsecutive >= 2).Count();
                // Words below that count 1/8 for each consecutive hit, so a `MaxConsecutive` of 1
                // adds 0.125.
                var partialCount = userData.words.Where(t => t.Family == family && t.MaxConsecutive < 2).Sum(t => t.MaxConsecutive / 8.0);
                // Twenty words complete a family. For example, 10 full words and 4 words at 1 give
                // (10 + 0.5) / 20 = 0.525. A locked family is capped at 0.95 until
                // `CheckMissingBadge` grants its badge.
                var percent = Math.Min(0.95, (count + partialCount) / 20.0);

                result.Add(new Tuple<string, double>(family, percent));
            }
            return result;
        }

        /// <summary>
        /// Lifts up to 20 words of the first family without a badge to a `MaxConsecutive` of 2.
        /// That reaches the badge threshold only if the family has that many words below 2.
        /// </summary>
        public static void CheatFamily()
        {
            var families = userData.words.Select(t => t.Family).Distinct();
            // This is null when every family already has a badge; the log line below then prints
            // an empty name.
            var chosen = families.Where(t => !userData.badges.Contains(t)).FirstOrDefault();

            if (chosen != null)
            {
                var victims = userData.words.Where(t => t.Family == chosen && t.MaxConsecutive < 2).Take(20).ToList();
                foreach(var victim in victims)
                {
                    victim.MaxConsecutive = 2;
                }

            }

            Console.WriteLine("Cheating on " + chosen);
        }

        /// <summary>
        /// Grants a badge for each locked family with at least 20 words whose `MaxConsecutive` is 2
        /// or more, and shows the streak effect. Pass `noPopup` to update badges silently.
        /// </summary>
        public static void CheckMissingBadge(bool noPopup = false)
        {
            // Get all locked families with words in userdata, add each where count >= 20 to userData.badges

            var allLockedFamilies = userData.words.Select(t => t.Family).Distinct().Where(t => !string.IsNullOrWhiteSpace(t)).Where(t => !userData.badges.Contains(t)).ToList();

            foreach (var family in allLockedFamilies)
            {
                if (userData.words.Where(t => t.Family == family && t.MaxConsecutive >= 2).Count() >= 20)
                {
                    userData.badges.Add(family);

                    if (!noPopup)
                    {
                        var popup = new GamePopup
                        {
                            messageTop = "Tadaa!",
                            badge = GetBadge(family),
                            messageBottom = "Du kriss en nei Bild",
                            isSharable = true,
                            FBText = "Tadaa! Du kriss en nei Bild " + family,
                            FBCaption = "Bild " + family,
                        };
                        GamePage.ShowPopup(popup);
                    }
                }
            }

            // Fires on a streak of 5, 10, 15 … that beats the stored best. For example, a best of
            // 10 and a streak of 15 raises the best to 15 and shows the effect; a streak of 0 does
            // not pass the greater-than test when the best is 0 or more.
            if (!noPopup && userData.Kopplabunz % 5 == 0 && userData.Kopplabunz > userData.BestKopplabunz)
            {
                userData.BestKopplabunz = userData.Kopplabunz;
                GamePage.ShowBlingBling(Kopplabunz);
            }
        }


        /// <summary>
        /// Serialises the whole record and overwrites user.json. It runs after nearly every change,
        /// from the UI and from background tasks.
        /// </summary>
        private static void SaveUserData()
        {
            var text = JsonConvert.SerializeObject(userData);
            File.WriteAllText(Path.Combine(Constants.BasePath, "user.json"), text);
        }

        public static void Replay()
        {
            GamePage.Replay();
        }

        /// <summary>
        /// Giving up scores 0 for this word; the page is told where the target sits in the grid.
        /// </summary>
        public static void Solve()
        {
            userData.MaxScoreDelta = 0;
            // `IndexOf` finds the first slot holding the current word's ID, the one `NextWord`
            // placed.
            GamePage.SetSolve(userData.CurrentGridID.ToList().IndexOf(CurrentWord.ID));
        }

        /// <summary>
        /// Each hint costs 2 points of the possible score, down to 0. The hint text is the word's
        /// translation in the current help language.
        /// </summary>
        public static void Hint()
        {
            userData.MaxScoreDelta = Math.Max(userData.MaxScoreDelta - 2, 0);
            GamePage.SetHint(CurrentWord.Translations[userData.CurrentHelpLanguage]);
        }

        public static int GetKopplaScore()
        {
            return userData.BestKopplabunz;
        }

        /// <summary>
        /// Handles a tap on grid slot `index`. A correct tap scores `MaxScoreDelta` and moves to a
        /// new word; a wrong tap lowers the possible score and shows the answer.
        /// </summary>
        public static void Play(int index)
        {
            if (userData.CurrentGridID[index] == CurrentWord.ID)
            {
                // Only a first-try, unhinted answer (delta still 5) counts as correct for the
                // word's statistics and streak. Anything less counts as incorrect even though the
                // tap was right.
                if(userData.MaxScoreDelta == 5)
                {
                    CurrentWord.Correct++;
                    CurrentWord.Consecutive++;
                    if(CurrentWord.Consecutive > CurrentWord.MaxConsecutive)
                    {
                        CurrentWord.MaxConsecutive = CurrentWord.Consecutive;
                    }
                    userData.Kopplabunz++;

                    // Checked before this answer's delta is added. For example, 11 full answers
                    // give 55, and the 12th full answer shows a text effect.
                    if (SinceLastBling > 50)
                    {
                        GoBlingBling();
                    }
                }
                else
                {
                    CurrentWord.Incorrect++;
                    CurrentWord.Consecutive = 0;
                    userData.Kopplabunz = 0;
                }
                CurrentWord.RandomVariant = rand.Next(); // shuffle the order for the next word pick
                // Adds 5, 4, 2 or 0, depending on earlier mistakes and hints.
                userData.Score += userData.MaxScoreDelta;

                userData.SinceLastPiece += userData.MaxScoreDelta;
                SinceLastBling += userData.MaxScoreDelta;
                // A piece needs more than 200 accumulated points, e.g. 41 full answers (205). The
                // remainder is dropped, because the counter goes back to 0.
                if (userData.SinceLastPiece > 200)
                {
                    userData.SinceLastPiece = 0;
                    userData.PuzzelPieces += 1;

                    // Pieces beyond the phrase length still count but show no effect. The puzzle
                    // sound plays only when the last needed piece arrives.
                    if(userData.PuzzelPieces <= GetTotalPuzzleWords())
                    {
                        GamePage.ShowBlingBling(PuzzleBling);
                        if (userData.PuzzelPieces == GetTotalPuzzleWords())
                        {
                            PlayUISound("Puzzle");
                        }
                    }

                }

               

                // Runs before `NextWord` so that the badge check uses this answer's updated
                // `MaxConsecutive`.
                CheckMissingBadge();

                NextWord();
                GamePage.Refresh();
            }
            else
            {
                userData.Kopplabunz = 0;
                // Penalty steps: the first miss takes 5 to 4, and later misses or hints remove 2
                // each, down to 0 (5 → 4 → 2 → 0).
                if (userData.MaxScoreDelta == 5)
                {
                    userData.MaxScoreDelta -= 1;
                }
                else
                {
                    userData.MaxScoreDelta = Math.Max(userData.MaxScoreDelta - 2, 0);
                }

                var popup = new GamePopup
                {
                    messageTop = "Nee!\n\n" + CurrentWord.articleLU + "\n" + CurrentWord.LU
                };
                GamePage.ShowPopup(popup);
            }
            SaveUserData();
        }

        /// <summary>
        /// Shows the next text from `Blings` in turn, wrapping around, and restarts the
        /// accumulation counter.
        /// </summary>
        private static void GoBlingBling()
        {
            SinceLastBling = 0;

            CurrentBling = (CurrentBling + 1) % Blings.Length;

            var bling = new GameBling
            {
                data = Blings[CurrentBling],
                isScaling = true
            };
            GamePage.ShowBlingBling(bling);
        }

        /// <summary>
        /// Rewrites the two accented letters in the word's LU text through `Replace` before the
        /// word is shown.
        /// </summary>
        private static void SimplifyUTF8(BattaWord w)
        {
            w.LU = w.LU.Replace("ë", "ë");
            w.LU = w.LU.Replace("é", "é");
        }

        /// <summary>
        /// Picks the next target word and fills the 12 grid slots with it and 11 other words,
        /// placing more words of the target's family as the level rises.
        /// </summary>
        private static void NextWord()
        {
            try
            {
                // Each new word starts at the full possible score of 5.
                userData.MaxScoreDelta = 5;
                var previous = userData.CurrentWordId;
                // The product of two uniform values clusters near 0, so the least practised words
                // are picked most often. The index runs from 0 to n-2 because the previous word is
                // excluded, which leaves n-1 candidates.
                var index = (int)Math.Round(rand.NextDouble() * rand.NextDouble() * (userData.words.Count-2));
                
               // The second `OrderBy` is the main sort, by `Correct` + `Consecutive`. LINQ sorting
               // is stable, so the `RandomVariant` order breaks ties, and that order is reshuffled
               // after each answer.
               CurrentWord = userData.words.Where(t => t.ID != previous)
                                            .OrderBy(t => t.RandomVariant)
                                            .OrderBy(t => t.Correct + t.Consecutive)
                                            .ElementAt(index);

                userData.CurrentWordId = CurrentWord.ID;

                SimplifyUTF8(CurrentWord);

                // Counts grid words per family; it is used to reach the family quota for the
                // target and to cap other families at 5.
                var familyCount = new Dictionary<string, int>();
                familyCount.Add(CurrentWord.Family, 0);

                // The slot that holds the correct word, 0..11.
                var mustBeSame = rand.Next() % 12;

                for (var i = 0; i < 12; i++)
                {
                    if (i == mustBeSame)
                    {
                        userData.CurrentGridID[i] = userData.CurrentWordId;
                        familyCount[CurrentWord.Family] += 1;
                    }
                    else
                    {
                        // The same-family quota grows across the slots. For example, at level 6
                        // and slot 8 the bound is 6 × 8/12 = 4, so while fewer than 4
                        // target-family words are placed, this pick must come from that family.
                        var mustBeSameFamily = familyCount[CurrentWord.Family] < userData.Level * (1.0*i/12);

                        // Words without a family are never paired by family; picks come from all
                        // words.
                        if(string.IsNullOrEmpty(CurrentWord.Family))
                        {
                            mustBeSameFamily = false;
                        }

                        var success = false;
                        var sameFamilyChoices = userData.words.Where(t => !mustBeSameFamily || t.Family == CurrentWord.Family).ToList();

                        while (!success)
                        {
                            bool duplicateWord = false;
                            // Draws at random until a pick is acceptable; each rejected draw
                            // simply tries again.
                            var pickIndex = rand.Next(sameFamilyChoices.Count);
                            var pick = sameFamilyChoices[pickIndex];
                            if (!familyCount.ContainsKey(pick.Family))
                            {
                                familyCount.Add(pick.Family, 0);
                            }

                            // Rejects a word already placed in an earlier slot, so the grid holds
                            // 12 distinct IDs.
                            for (var j = 0; j < i; j++)
                            {
                                if (userData.CurrentGridID[j] == pick.ID)
                                {
                                    duplicateWord = true;
                                }
                            }

                            // A pick is refused if it is the target itself, a duplicate, or from
                            // another family that already has 5 words in the grid. The target's
                            // family has no cap.
                            if (pick.ID != userData.CurrentWordId && !duplicateWord && (familyCount[pick.Family] < 5 || pick.Family == CurrentWord.Family))
                            {
                                bool ok = false;
                                // When the target has no family, the cap of 5 applies to every
                                // pick, including other words without a family.
                                if (string.IsNullOrEmpty(CurrentWord.Family))
                                {
                                    if (familyCount[pick.Family] < 5)
                                    {
                                        ok = true;

                                    }
                                }
                                else
                                {
                                    ok = true;
                                }

                                if (ok)
                                {
                                    success = true;
                                    familyCount[pick.Family] += 1;
                                    userData.CurrentGridID[i] = pick.ID;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any failure while picking or filling starts over with a new random word, as long
                // as more than one word exists.
                if (userData.words.Count > 1)
                    NextWord();
            }
    }

        /// <summary>
        /// Image of a word by ID, zero-padded to four digits: ID 42 gives Img/0042.png.
        /// </summary>
        private static string GetImgPath(int id)
        {
            var path = Path.Combine(Constants.BasePath, "Img");
            return Path.Combine(path, id.ToString("0000") + ".png");
        }

        /// <summary>
        /// Sound of a word by ID in the same four-digit form: ID 42 gives Snd/0042.mp3.
        /// </summary>
        private static string GetSndPath(int id)
        {
            var path = Path.Combine(Constants.BasePath, "Snd");
            return Path.Combine(path, id.ToString("0000") + ".mp3");
        }
    

        /// <summary>
        /// Returns the image paths for the 12 grid slots. After a restart it first restores
        /// `CurrentWord` from the saved ID, or builds a new grid if that word no longer exists.
        /// </summary>
        public static string[] GetImgList()
        {
            if (CurrentWord == null)
            {
                CurrentWord = userData.words.Where(t => t.ID == userData.CurrentWordId).FirstOrDefault();

                if (CurrentWord == null)
                {
                    NextWord();
                }
            }

            return userData.CurrentGridID.Select(t => GetImgPath(t)).ToArray();
        }

        public static string GetFirstLine()
        {
            if (CurrentWord == null)
            {
                return "";
            }
            return CurrentWord.articleLU;
        }

        public static string GetSecondLine()
        {
            if (CurrentWord == null)
            {
                return "";
            }
            return CurrentWord.LU;
        }

        /// <summary>
        /// Plays the current word's recording only when a voice product is active. `inForce` is
        /// passed on to the player unchanged.
        /// </summary>
        public static void PlaySound(bool inForce = false)
        {
            if (userData.isSoundActive)
            {
                XPlay.XPlaySound.PlaySnd(GetSndPath(CurrentWord.ID), inForce);
            }
        }

        public static void PlayUISound(string name)
        {
            var path = Path.Combine(Constants.BasePath, "Snd");
            var fullpath = Path.Combine(path, name + ".mp3");
            XPlay.XPlaySound.PlaySnd(fullpath);
        }

        /// <summary>
        /// Keeps only the last exception's message and stack, saved to disk so they can be shown
        /// after a restart.
        /// </summary>
        public static void SaveException(Exception e)
        {
            userData.LastExceptionName = e.Message;
            userData.LastExceptionStack = e.StackTrace;
            SaveUserData();
        }

        public static void ShowLastException()
        {
            App.ShowException(userData.LastExceptionName, userData.LastExceptionStack);
        }

        /// <summary>
        /// Checks an email/password pair against the product codes and returns the ID of the
        /// product it unlocks, or null. The product list is refreshed first, so newly listed codes
        /// count.
        /// </summary>
        public static async Task<string> ActivateNewCode(string email, string password)
        {
            await UpdateProductList();

            foreach(var product in userData.products.Where(t => !string.IsNullOrWhiteSpace(t.Code)))
            {
                // The expected password is the first 10 hex characters of an MD5 over the trimmed
                // lowercase email, a fixed marker text and the product code. The comparison
                // ignores case.
                var codeHashInput = email.Trim().ToLower() + " Batta3 " + product.Code;
                var hashResult = CalculateMD5Hash(codeHashInput).Substring(0,10);
                if (hashResult.ToLower() == password.ToLower())
                {
                    return product.ProductID;
                } 
            }

            // If no code matches, the pair stored by `CreateAccount` unlocks the base product
            // instead.
            if(email.Trim().ToLower() == userData.StoredEmail && userData.StoredPassword.ToLower() == password.ToLower())
            {
                return "lu.synotia.batta.garvirenpro.base";
            }
            return null;
        }

        /// <summary>
        /// Stores the account pair in the user record. The email is lowercased to match the
        /// lowercase comparison in `ActivateNewCode`.
        /// </summary>
        public static async Task CreateAccount(string email, string password)
        {
            userData.StoredEmail = email.ToLower();
            userData.StoredPassword = password;
            SaveUserData();
        }


        /// <summary>
        /// While a download or restore is still flagged, the value is held at 0.99 at most, so the
        /// UI does not report completion before the flags clear.
        /// </summary>
        public static double GetLoadingProgress()
        {
            var result = loadingProgress;
            if(isDownloading || isRestoring)
            {
                result = Math.Min(result, 0.99);
            }
            return result;
        }


        /// <summary>
        /// Offers the long-term product only to migrated users without active sound, only when the
        /// store allows payments, and only if that product is listed and not yet bought.
        /// </summary>
        public static async Task<bool> ShouldBuyLongterm()
        {
            
                if (userData.isMigrated && !userData.isSoundActive)
                {
                    var canPurchase = await InAppController.Instance.CanMakePayements(); // check BP/GP
                    if (canPurchase)
                    {
                        await InAppController.Instance.RefreshData(); // check InApps
                        var longterm = userData.products.Where(t => t.ProductID == "lu.synotia.batta.garvirenpro.longterm").FirstOrDefault();
                        if (longterm != null)
                        {
                            if (!longterm.isPurchased)
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
        }

        /// <summary>
        /// Unlocks the long-term product without a store call: it marks it and every voice product
        /// with neither package nor code as purchased, downloaded and current, and turns sound on.
        /// </summary>
        public static async Task BuyLongterm()
        {
            var longterm = userData.products.Where(t => t.ProductID == "lu.synotia.batta.garvirenpro.longterm").FirstOrDefault();
            if (longterm != null)
            {
                userData.isSoundActive = true;

                longterm.isPurchased = true;
                longterm.isDownloaded = true;
                longterm.CurrentVersion = longterm.AvailableVersion;

                foreach (var other in userData.products.Where(t => t.isVoices && string.IsNullOrEmpty(t.PackageName) && string.IsNullOrWhiteSpace(t.Code)))
                {
                    other.isDownloaded = true;
                    other.isPurchased = true;
                    other.CurrentVersion = other.AvailableVersion;
                }
                SaveUserData();
            }
        }

        /// <summary>
        /// Called when a restore run ends; this clears the 0.99 cap in `GetLoadingProgress`.
        /// </summary>
        public static void RestoreFinished()
        {
            isRestoring = false;
            loadingProgress = 1.0;
        }

        /// <summary>
        /// GETs a path on the content server and returns the body as text, or null on any exception
        /// such as a network failure.
        /// </summary>
        public static async Task<string> GetServerData(string url)
        {
            var fullUrl = Constants.WebServer + url;

            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    client.DefaultRequestHeaders.Add("User-Agent", "C# App");
                    using (var response = await client.GetAsync(fullUrl))
                    using (var content = response.Content)
                    {
                        return await content.ReadAsStringAsync();
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Problem connecting to server: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Marks the product purchased, matching the ID case-insensitively. An unknown ID makes
        /// `existing` null here.
        /// </summary>
        public static async Task ConfirmPurchase(string productId)
        {
            var existing = userData.products.Where(t => t.ProductID.ToLower() == productId.ToLower()).FirstOrDefault();

            existing.isPurchased = true;

            SaveUserData();
        }

        /// <summary>
        /// Merges the server's inapps.csv into the stored products. A failed fetch leaves the list
        /// unchanged.
        /// </summary>
        public static async Task UpdateProductList()
        {
            Console.WriteLine("Downloading list...");
            var m = await GetServerData("inapps.csv");
            Console.WriteLine("Downloaded list!");

            if (m == null)
            {
                return;
            }

            // Skips the header row. Columns are: code; product ID; package .tgz; always-there
            // flag; version; voices flag.
            var lines = m.Replace("\r","").Split('\n').Skip(1).Select(t => t.Split(';').ToList()).ToList();

            foreach (var prod in lines)
            {
                if (!string.IsNullOrWhiteSpace(prod[1]))
                {
                    // The long-term product is taken into the list only for migrated users.
                    if (prod[1] != "lu.synotia.batta.garvirenpro.longterm" || userData.isMigrated)
                    {

                        // Matches IDs exactly here, so existing entries keep their download state
                        // and only the server fields are overwritten.
                        var existing = userData.products.Where(t => t.ProductID == prod[1]).FirstOrDefault();
                        if (existing == null)
                        {
                            existing = new AvailableProduct();
                            userData.products.Add(existing);
                            existing.ProductID = prod[1];
                        }

                        existing.Code = prod[0];
                        existing.PackageName = prod[2].Replace(".tgz", "");
                        existing.isAlwaysThere = prod[3] == "TRUE";
                        existing.AvailableVersion = prod[4];
                        existing.isVoices = prod[5] == "TRUE";
                        // A ".lang." ID names a help language by its last dot segment, e.g.
                        // "x.lang.DE" gives "DE".
                        existing.LanguageName = existing.ProductID.Contains(".lang.") ? existing.ProductID.Split('.').Last() : null;
                    }
                }
            }

            SaveUserData();
        }


        /// <summary>
        /// True when the product is installed and its installed version equals the listed version,
        /// so a newer server version gives false.
        /// </summary>
        public static bool IsDownloadedAndUpToDate(string productId)
        {
            var existing = userData.products.Where(t => t.ProductID.ToLower() == productId.ToLower()).FirstOrDefault();
            if (existing == null)
            {
                return false;
            }
            return existing.isDownloaded && existing.CurrentVersion == existing.AvailableVersion;
        }

        public static bool IsDownloaded(string productId)
        {
            var existing = userData.products.Where(t => t.ProductID.ToLower() == productId.ToLower()).FirstOrDefault();
            if (existing == null)
            {
                return false;
            }
            return existing.isDownloaded;
        }


        public static bool IsPurchased(string productId)
        {
            var existing = userData.products.Where(t => t.ProductID.ToLower() == productId.ToLower()).FirstOrDefault();
            if (existing == null)
            {
                return false;
            }
            return existing.isPurchased;
        }

        public static bool IsAlwaysThere(string productId)
        {
            var existing = userData.products.Where(t => t.ProductID.ToLower() == productId.ToLower()).FirstOrDefault();
            if (existing == null)
            {
                return false;
            }
            return existing.isAlwaysThere;
        }

        /// <summary>
        /// Removes a product's package files and words, clears the download flag of every product
        /// sharing that package, and turns sound off when no downloaded voice product remains.
        /// </summary>
        public static void DeleteProduct(string productId)
        {
            // Delete operation

            var existing = userData.products.Where(t => t.ProductID.ToLower() == productId.ToLower()).FirstOrDefault();
            // check if correct product

            if (existing != null)
            {
                if (!string.IsNullOrWhiteSpace(existing.PackageName))
                {
                    DeleteContent(existing.PackageName);
                }

                existing.isDownloaded = false;

                foreach (var subproduct in userData.products.Where(t => t.PackageName == existing.PackageName && t.isDownloaded))
                {
                    subproduct.isDownloaded = false;
                }

                var anyVoice = userData.products.Where(t => t.isDownloaded && t.isVoices).FirstOrDefault();
                userData.isSoundActive = anyVoice != null;
            }

            // Falls back to FR if the active language's product was just removed, and rebuilds the
            // grid because its words may be gone.
            ActivateLanguage(userData.CurrentHelpLanguage);
            NextWord();
            SaveUserData();
        }

        public static List<AvailableProduct> GetProducts()
        {
            return userData.products;
        }

        /// <summary>
        /// Deletes the package folder, drops its words from the record, then removes each dropped
        /// word's image and sound file.
        /// </summary>
        private static void DeleteContent(string packageName)
        {
            var path = Path.Combine(Constants.BasePath, packageName);
            Directory.Delete(path, true);

            var toRemove = userData.words.Where(t => t.PackageName == packageName).ToList();

            userData.words = userData.words.Where(t => t.PackageName != packageName).ToList();

            foreach (var word in toRemove)
            {
                DeleteAudio(word.ID);
                DeleteImg(word.ID);
            }
           
        }

        private static void DeleteAudio(int id)
        {
            File.Delete(GetSndPath(id));
        }

        private static void DeleteImg(int id)
        {
            File.Delete(GetImgPath(id));
        }

        /// <summary>
        /// Streams a URL to a file and reports success. Progress goes from 0 to 0.5 of
        /// `loadingProgress`; a stall or an early end gives false.
        /// </summary>
        private static async Task<bool> DownloadFile(string url, string path)
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                client.DefaultRequestHeaders.Add("User-Agent", "C# App");
                using (var response = await client.GetAsync(url, System.Net.Http.HttpCompletionOption.ResponseHeadersRead))
                using (var input = await response.Content.ReadAsStreamAsync())
                {
                    DateTime deadline;
                    var buffer = new byte[2048];
                    // Uses the Content-Length header when present; otherwise it asks the stream
                    // for its length.
                    var totalLength = response.Content.Headers.ContentLength ?? input.Length;
                    long totalRead = 0;

                    // watchdog: ends when no data arrived before the deadline
                    deadline = DateTime.Now.AddSeconds(10);
                    // The watchdog finishes once the deadline passes. The first chunk gets 10
                    // seconds, and each later chunk must arrive within 2 seconds of the previous
                    // one.
                    var watchdog = Task.Factory.StartNew(() =>
                    {
                        while (deadline > DateTime.Now)
                        {
                            Task.Delay(100).Wait();
                        }
                    });
                    var pending = new Task[2];
                    pending[0] = watchdog;

                    using (var output = File.Open(path, FileMode.Create))
                    {
                        while (totalRead < totalLength)
                        {
                            try
                            {
                                var readTask = input.ReadAsync(buffer, 0, 2048);
                                pending[1] = readTask;
                                // Waits for whichever ends first, the read or the watchdog.
                                await Task.WhenAny(pending);

                                if (watchdog.Status == TaskStatus.RanToCompletion)
                                {
                                    throw new Exception("TimeOut");
                                }

                                // Any data in time pushes the stall deadline 2 seconds forward.
                                deadline = DateTime.Now.AddSeconds(2);

                                var read = await readTask;
                                // Zero bytes before `totalLength` is reached means the connection
                                // ended early.
                                if (read == 0)
                                {
                                    throw new Exception("File interrupted");
                                }

                                await output.WriteAsync(buffer, 0, read);
                                totalRead += read;
                                // Download fills the first half of the bar; for example, half the
                                // file read gives 0.25.
                                loadingProgress = Math.Min(0.5, totalRead * 0.5 / totalLength);
                            }
                            catch
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Re-downloads a purchased product that is not installed. It waits in 500 ms steps until
        /// no other download is running, so downloads run one at a time.
        /// </summary>
        public static async Task RestorePurchase(string productId)
        {
            // find existing product

            var existing = userData.products.Where(t => t.ProductID.ToLower() == productId.ToLower()).FirstOrDefault();

            if (existing != null && !existing.isDownloaded)
            {
                while (isDownloading)
                {
                    await Task.Delay(500);
                }
                Console.WriteLine("Restoring " + productId);
                existing.isPurchased = true;
                LaunchDownload(productId);
            }

        }


        /// <summary>
        /// Lazily sets the help language: a null language becomes FR through `ActivateLanguage`.
        /// </summary>
        public static string GetActiveLanguage()
        {
            if (userData.CurrentHelpLanguage == null)
            {
                ActivateLanguage(userData.CurrentHelpLanguage);
            }
            return userData.CurrentHelpLanguage;
        }

        /// <summary>
        /// Help languages the player can switch to: the names of downloaded products that carry a
        /// language.
        /// </summary>
        public static List<string> GetAllLanguages()
        {
            return userData.products.Where(t => t.LanguageName != null && t.isDownloaded).Select(t => t.LanguageName).ToList();
        }


        public static bool IsLanguageActive(string lang)
        {
            if (string.IsNullOrEmpty(userData.CurrentHelpLanguage))
            {
                ActivateLanguage(null);
            }

            return userData.CurrentHelpLanguage == lang;
        }

        /// <summary>
        /// Sets the help language if it is FR or belongs to a downloaded language product; anything
        /// else, including null, falls back to FR.
        /// </summary>
        public static void ActivateLanguage(string lang)
        {
            if (lang == null)
            {
                ActivateLanguage("FR"); // base language
            }
            else
            { 
                var exists = lang == "FR" || userData.products.Where(t => t.LanguageName == lang && t.isDownloaded).FirstOrDefault() != null;
                if (!exists)
                {
                    ActivateLanguage("FR");
                }
                else
                {
                    userData.CurrentHelpLanguage = lang;
                }
            }
        }

        /// <summary>
        /// First-run setup: registers and imports the bundled base package, then adds the built-in
        /// FR language entry, marking both as purchased and installed.
        /// </summary>
        private static void LoadBasePackage()
        {
            // load base file, store it to user data
            var product = new AvailableProduct
            {
                ProductID = "lu.synotia.batta.garvirenpro.base",
                PackageName = "base",
                isAlwaysThere = true,
                AvailableVersion = Constants.IntegratedDBBaseVersion.ToString(),
            };
            userData.products.Add(product);

            // import base package
            var path = Path.Combine(Constants.BasePath, "base.tgz");
            // Copies the bundled archive next to the data so that it can be opened, imported and
            // then deleted like a downloaded one.
            File.Copy(GetOSPath("base.tgz"), path);

            // Blocks with `Wait()`; this runs on the background setup task started by
            // `GetFirstPage`.
            ImportPackage(path, product.PackageName).Wait();
            File.Delete(path);

            // Parses words.csv again after the import; `ReadPackageDictionary` updates existing
            // IDs, so this adds no duplicate words.
            ReadPackageDictionary(product.PackageName).Wait();

            product.isPurchased = true;
            product.isDownloaded = true;
            product.CurrentVersion = product.AvailableVersion;

            Console.WriteLine("Base package loaded");

            // FR has no package of its own, and an empty package name marks it as needing no
            // download.
            product = new AvailableProduct
            {
                ProductID = "lu.synotia.batta.garvirenpro.lang.FR",
                PackageName = "",
                isAlwaysThere = true,
                AvailableVersion = "1",
                CurrentVersion = "1",
                isPurchased = true,
                isDownloaded = true,
                LanguageName = "FR"
            };
            userData.products.Add(product);

            Console.WriteLine("FR voice loaded");

        }

        /// <summary>
        /// Starts a background download and import of a product, then marks it and its related
        /// products as installed. `isDownloading` stays true until the task ends.
        /// </summary>
        public static void LaunchDownload(string productId)
        {
            isDownloading = true;

            Console.WriteLine("LaunchDownload " + productId);

            Task.Factory.StartNew(async () =>
            {
                try
                {
                    var existing = userData.products.Where(t => t.ProductID.ToLower() == productId.ToLower()).FirstOrDefault();
                    var success = true;

                    // Products with a package are fetched as <package>.tgz from the content
                    // server; products without one only need their flags set.
                    if (!string.IsNullOrEmpty(existing.PackageName))
                    {
                        var url = Constants.WebServer + existing.PackageName + ".tgz";
                        var destination = Path.Combine(Constants.BasePath, existing.PackageName + ".tgz");

                        success = await DownloadFile(url, destination);

                        if (success)
                        {
                            await ImportPackage(destination, existing.PackageName);
                            File.Delete(destination);
                        }
                        else
                        {
                            // Failure jumps to the catch, skipping every flag update below, but
                            // the progress and `isDownloading` reset still run.
                            throw new Exception("Download failed");
                        }
                    }
                    else
                    {
                        // if null, mark as done
                        loadingProgress = 1.0;
                    }

                    // Any voice product switches sound on, as soon as the package step has not
                    // thrown.
                    if (existing.isVoices)
                    {
                        userData.isSoundActive = true;
                    }

                    if (success)
                    {
                        // keep a version to check for updates
                        existing.isDownloaded = true;
                        existing.isPurchased = true;
                        existing.CurrentVersion = existing.AvailableVersion;

                        // Products sharing this package and having no code count as installed too.
                        // Voice products among them are only included when this product is a voice
                        // product.
                        foreach (var other in userData.products.Where(t => t.PackageName == existing.PackageName && !string.IsNullOrWhiteSpace(t.PackageName) && string.IsNullOrWhiteSpace(t.Code)))
                        {
                            if (existing.isVoices || !other.isVoices)
                            {
                                other.isDownloaded = true;
                                other.isPurchased = true;
                                other.CurrentVersion = other.AvailableVersion;
                            }
                        }

                        // A voice product also unlocks every voice product with neither package
                        // nor code.
                        if (existing.isVoices)
                        {
                            foreach (var other in userData.products.Where(t => t.isVoices && string.IsNullOrEmpty(t.PackageName) && string.IsNullOrWhiteSpace(t.Code)))
                            {
                                other.isDownloaded = true;
                                other.isPurchased = true;
                                other.CurrentVersion = other.AvailableVersion;
                            }
                        }

                        // A language product also unlocks the non-voice entries of the same
                        // language that have neither package nor code.
                        if (!string.IsNullOrWhiteSpace(existing.LanguageName))
                        {
                            foreach (var other in userData.products.Where(t => t.LanguageName == existing.LanguageName && !t.isVoices && string.IsNullOrEmpty(t.PackageName) && string.IsNullOrWhiteSpace(t.Code)))
                            {
                                other.isDownloaded = true;
                                other.isPurchased = true;
                                other.CurrentVersion = other.AvailableVersion;
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(existing.LanguageName))
                    {
                        // Switches to the language just installed; `ActivateLanguage` checks that
                        // it is now downloaded.
                        ActivateLanguage(existing.LanguageName); // store in userData
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Problem with download " + e.Message + "\n" + e.StackTrace);
                }

                SaveUserData();

                loadingProgress = 1.0;
                isDownloading = false;
                Console.WriteLine("Downloading done.");
            });

           
        }

        
        /// <summary>
        /// Read by the polling loop in `RestorePurchase` and by `GetLoadingProgress` while a
        /// download task writes it on another thread.
        /// </summary>
        public static volatile bool isDownloading = false;
        /// <summary>
        /// Set outside this class while a restore runs; `RestoreFinished` clears it.
        /// </summary>
        public static bool isRestoring = false;
       


        /// <summary>
        /// Replaces a package's phrases with those in its puzzle.csv. Column 0 is the level, and
        /// column 1 the phrase split on spaces into puzzle pieces.
        /// </summary>
        private static async Task ReadPackagePuzzle(string packageName)
        {
            var path = Path.Combine(Constants.BasePath, packageName);
            var puzzlePath = Path.Combine(path, "puzzle.csv");

            var m = File.ReadAllText(puzzlePath);

            // Skips the header row and blank lines.
            var lines = m.Replace("\r","").Split('\n').Skip(1).Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t.Split(';').ToList()).ToList();

            // Removes this package's earlier phrases first, so a re-import does not double them.
            userData.phrases = userData.phrases.Where(t => t.PackageName != packageName).ToList();

            foreach (var line in lines)
            {
                var phrase = new BattaPhrase
                {
                    Level = int.Parse(line[0]),
                    RandomVariant = rand.Next(),
                    Words = line[1].Split(' ').Where(t => !string.IsNullOrWhiteSpace(t)).ToList(),
                    PackageName = packageName
                }; 
                userData.phrases.Add(phrase);
            }

            SaveUserData();
        }

        /// <summary>
        /// Merges a package's words.csv into the record. Columns are ID, article, word and family,
        /// followed by one column per translation language.
        /// </summary>
        private static async Task ReadPackageDictionary(string packageName)
        {
            var path = Path.Combine(Constants.BasePath, packageName);
            var dicPath = Path.Combine(path, "words.csv");
            var m = File.ReadAllText(dicPath);

            // Language codes come from the header after the fourth column; only two-letter names
            // count, e.g. "FR" or "DE".
            var langs = m.Replace("\r","").Split('\n').First().Split(';').Skip(4).Where(t => !string.IsNullOrWhiteSpace(t) && t.Length == 2).ToList();
            var lines = m.Replace("\r","").Split('\n').Skip(1).Select(t => t.Split(';').ToList()).ToList();


            foreach (var line in lines)
            {
                var nid = int.Parse(line[0]);
                var word = userData.words.Where(t => t.ID == nid).FirstOrDefault();
                // Words already present keep their practice counters and `RandomVariant`; only new
                // words get a random order key.
                if (word == null)
                {
                    word = new BattaWord();
                    word.ID = nid;
                    userData.words.Add(word);
                    word.RandomVariant = rand.Next();
                }
                word.articleLU = line[1];
                word.LU = line[2];
                word.Family = line[3];
                // Rebuilt on each import, so translations dropped from the file disappear. Column
                // 4 + i belongs to `langs[i]`.
                word.Translations = new Dictionary<string, string>();
                for (int i = 0; i < langs.Count; i++)
                {
                    word.Translations.Add(langs[i], line[4 + i]);
                }
                word.PackageName = packageName;
            }

            SaveUserData();
        }


        /// <summary>
        /// Unpacks a package archive: images go to Img, sounds to Snd and CSV files to the
        /// package's folder. Each CSV is parsed as soon as it is written.
        /// </summary>
        private static async Task ImportPackage(string path, string packageName)
        {
            var directory = Path.Combine(Constants.BasePath, packageName);
            var snd = Path.Combine(Constants.BasePath, "Snd");
            var img = Path.Combine(Constants.BasePath, "Img");

            Directory.CreateDirectory(directory);
            Directory.CreateDirectory(snd);
            Directory.CreateDirectory(img);

            using (var fileStream = System.IO.File.Open(path, FileMode.Open))
            using (var reader = ReaderFactory.Open(fileStream))
            {
                int currentEntry = 0;
                while (reader.MoveToNextEntry())
                {
                    currentEntry++;
                    // Import fills the second half of the bar by entry count. For example, 2000
                    // entries give 0.5 + 0.25 = 0.75, capped at 0.99 until the end.
                    loadingProgress = Math.Min(0.99, currentEntry / 8000.0 + 0.5);
                    // Directories and archive metadata entries, whose names contain "._" or
                    // "PaxHeader", are skipped.
                    if (!reader.Entry.IsDirectory && !reader.Entry.Key.Contains("._") &&
                    !reader.Entry.Key.Contains("PaxHeader"))
                    {
                        if (reader.Entry.Key.EndsWith(".png") || reader.Entry.Key.EndsWith(".mp3") || reader.Entry.Key.EndsWith(".csv"))
                        {
                            var ext = System.IO.Path.GetExtension(reader.Entry.Key);

                            bool isDictionary = false;
                            bool unknown = false;
                            string newPath = null;

                            switch (ext)
                            {
                                case ".png":
                                    newPath = img;
                                    break;
                                case ".mp3":
                                    newPath = snd;
                                    break;
                                case ".csv":
                                    isDictionary = true;
                                    newPath = directory;
                                    break;
                                default:
                                    unknown = true;
                                    break;
                            }

                            if (!unknown)
                            {
                                // Only the file name is kept, so folders inside the archive are
                                // flattened and equal names overwrite each other.
                                var name = System.IO.Path.GetFileName(reader.Entry.Key);

                                var fileName = System.IO.Path.Combine(newPath, name);

                                try
                                {
                                    using (var output = System.IO.File.Open(fileName, FileMode.Create))
                                    {
                                        reader.WriteEntryTo(output);
                                        output.Close();
                                    }

                                    if (isDictionary)
                                    {
                                        // words.csv and puzzle.csv are read right after being
                                        // written; other CSV files are stored only.
                                        if (name == "words.csv")
                                        {
                                            await ReadPackageDictionary(packageName);
                                        }
                                        else if (name == "puzzle.csv")
                                        {
                                            await ReadPackagePuzzle(packageName);
                                        }
                                    }
                                }
                                catch
                                {
                                    // A file that cannot be written or parsed is logged and
                                    // skipped; the rest of the archive is still imported.
                                    Console.WriteLine("Skipping file " + fileName);
                                } 
                            }
                        }
                    }
                }
            }

            loadingProgress = 1.0;
        }
    
    
    
        /// <summary>
        /// MD5 of the input as 32 uppercase hex characters. The text is encoded as ASCII, so each
        /// non-ASCII character becomes '?' before hashing.
        /// </summary>
        public static string CalculateMD5Hash(string input)
        {
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }


        /// <summary>
        /// Shared random source for word picks, grid fills, shuffles and `RandomVariant` values. It
        /// is seeded from the clock ticks modulo 1357, so the seed is 0..1356.
        /// </summary>
        public static System.Random rand = new System.Random((int)(DateTime.Now.Ticks % 1357L));
    }
}
