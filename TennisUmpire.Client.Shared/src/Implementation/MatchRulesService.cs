/*
 * Supplies match rule sets by merging four built-in sets, created in code with ids -1 to -4, with
 * custom sets stored through MatchRulesDataAccess. It also saves, reads and deletes the custom
 * sets. Stored rows keep the rule-set name in a separate column, so reads copy the row's Name onto
 * the Rules object and writes copy Rules.Name back into the row. The built-ins are rebuilt on
 * every call, so changing a returned object does not affect later calls.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TennisUmpire.Client.Shared.DataAccess;
using TennisUmpire.Client.Shared.Services;
using TennisUmpire.DTO;

namespace TennisUmpire.Client.Shared.Implementation
{
    public class MatchRulesService : IMatchRulesService
    {
        MatchRulesDataAccess _matchRulesDataAccess;

        public MatchRulesService(MatchRulesDataAccess matchRulesDataAccess)
        {
            _matchRulesDataAccess = matchRulesDataAccess;
        }

        /// <summary>
        /// Built-ins come first, then stored sets in the order the data access returns them.
        /// Passing customOnly as true leaves just the stored ones.
        /// </summary>
        public async Task<IList<MatchRulesModel>> GetMatchRulesAsync(bool customOnly)
        {
            var rules = new List<MatchRulesModel>();

            if (!customOnly)
            {
                rules.AddRange(GetPredefinedRules());
            }

            foreach(var rule in await _matchRulesDataAccess.GetRulesAsync())
            {
                var model = new MatchRulesModel()
                {
                    Id = rule.Id,
                    Rules = rule.Rules
                };

                // Rows whose Rules is null are left out of the list. The name is written onto the
                // Rules object itself, so the model's Rules carries the row's Name.
                if (model.Rules != null)
                {
                    model.Rules.Name = rule.Name;
                    rules.Add(model);
                }
            }

            return rules;
        }

        static List<MatchRulesModel> GetPredefinedRules()
        {
            var rules = new List<MatchRulesModel>();
            MatchRules  rule;

            // The nested initializers for SetRules and LastGameTibreaker have no new, so they set
            // properties on instances MatchRules already holds. If those were null, this would
            // throw NullReferenceException.
            rule = new MatchRules()
            {
                Name = "2 of 3 sets",
                WinningScore = 2,
                SetRules =
                {
                    SetType = SetType.Games,
                    WinningScore = 6,
                    HasAdvantagePoints = true,
                    TieGame = TieGame.Tiebreaker, 
                    Challenges = 3,
                    TiebreakerChallenges = 1,
                    LastGameTibreaker =
                    {
                        WinByTwo = true,
                        WinningScore = 7
                    }
                }
            };

            // Ids -1 to -4 belong to the built-ins, which exist only in code and never go through
            // the data access.
            rules.Add(new MatchRulesModel() { Id = -1, Rules = rule });

            rule = new MatchRules()
            {
                Name = "Pro set",
                WinningScore = 1,
                SetRules =
                {
                    SetType = SetType.Games,
                    WinningScore = 8,
                    HasAdvantagePoints = true,
                    TieGame = TieGame.Tiebreaker,
                    LastGameTibreaker =
                    {
                        WinByTwo = true,
                        WinningScore = 7
                    }
                }
            };

            rules.Add(new MatchRulesModel() { Id = -2, Rules = rule });

            // Only this set replaces LastSetRules with a new object: its last set is a single
            // tiebreaker played to 10 instead of a games set.
            rule = new MatchRules()
            {
                Name = "USTA 10 pt. tiebreaker",
                WinningScore = 2,
                SetRules =
                {
                    SetType = SetType.Games,
                    WinningScore = 6,
                    HasAdvantagePoints = true,
                    TieGame = TieGame.Tiebreaker,
                    LastGameTibreaker =
                    {
                        WinByTwo = true,
                        WinningScore = 7
                    },
                    Challenges = 3,
                    TiebreakerChallenges = 1
                },
                LastSetRules = new SetRules()
                {
                    SetType = SetType.Tiebreaker,
                    WinningScore = 10,
                    HasAdvantagePoints = true,
                    Challenges = 1
                }
            };

            rules.Add(new MatchRulesModel() { Id = -3, Rules = rule });


            // Sets to 4 games without advantage points. TiebreakerOneGameEarlier is set, and the
            // tiebreaker is played to 5 without needing a two-point lead.
            rule = new MatchRules()
            {
                Name = "Fast 4",
                WinningScore = 2,
                SetRules =
                {
                    SetType = SetType.Games,
                    WinningScore = 4,
                    HasAdvantagePoints = false,
                    TieGame = TieGame.Tiebreaker,
                    TiebreakerOneGameEarlier = true,
                    LastGameTibreaker =
                    {
                        WinByTwo = false,
                        WinningScore = 5
                    }
                }
            };

            rules.Add(new MatchRulesModel() { Id = -4, Rules = rule });

            return rules;
        }

        /// <summary>
        /// Copies Rules.Name into the row's Name column. A model with null Rules throws
        /// NullReferenceException here, and the same holds for the insert below.
        /// </summary>
        public async Task UpdateMatchRulesAsync(MatchRulesModel rules)
        {
            var rulesData = new MatchRulesData();
            rulesData.Id = rules.Id;
            rulesData.Name = rules.Rules.Name;
            rulesData.Rules = rules.Rules;

            await _matchRulesDataAccess.UpdateMatchRulesAsync(rulesData);
        }

        /// <summary>
        /// Returns the id the data access assigned to the new row.
        /// </summary>
        public async Task <int> InsertMatchRulesAsync(MatchRulesModel rules)
        {
            MatchRulesData rulesData = new MatchRulesData(); 
            rulesData.Id = rules.Id;
            rulesData.Name = rules.Rules.Name;
            rulesData.Rules = rules.Rules;

            return await _matchRulesDataAccess.InsertMatchRulesAsync(rulesData);
        }

        /// <summary>
        /// Unlike the list overload, a row with null Rules is still returned, as a model whose
        /// Rules is null.
        /// </summary>
        public async Task<MatchRulesModel> GetMatchRulesAsync(int ruleId)
        {
            var data = await _matchRulesDataAccess.ReadAsync(ruleId);

            var model = new MatchRulesModel()
            {
                Id = data.Id,
                Rules = data.Rules
            };

            if (model.Rules != null)
            {
                model.Rules.Name = data.Name;
            }

            return model;
        }

        public async Task DeleteMatchRulesAsync(int ruleId)
        {
            await _matchRulesDataAccess.DeleteAsync(ruleId);
        }
    }
}
