/*
 * Describes a studio by its name, id and game list, and turns lists of studios, or of one studio's
 * games, into string arrays for dropdown menus. Both static builders return a lone "-" entry when
 * there is no data. Otherwise they put "-" first (optional for studios) and give each name one
 * more trailing space than the name before it, so equal names still produce distinct labels.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GameAnalyticsSDK.Setup
{
    public class Studio	
    {
        public string Name { get; private set; }
        public string ID { get; private set; }
        public List<Game> Games { get; private set; }

        public Studio(string name, string id, List<Game> games)
        {
            this.Name = name;
            this.ID = id;
            this.Games = games;
        }

        /// <summary>
        /// With addFirstEmpty, studios named A and B give "-", "A", "B " and without it "A", "B ".
        /// A null list always yields just "-".
        /// </summary>
        public static string[] GetStudioNames(List<Studio> studios, bool addFirstEmpty = true)
        {
            if (studios == null)
            {
                string[] noDropdownItem = new string[1];
                noDropdownItem[0] = "-";
                return noDropdownItem;
            }

            if (addFirstEmpty)
            {
                string[] studioNames = new string[studios.Count + 1];
                studioNames[0] = "-";
                string addSomeSpace = string.Empty;
                for (int i = 0; i < studios.Count; i++)
                {
                    studioNames[i + 1] = studios[i].Name + addSomeSpace;
                    addSomeSpace += " ";
                }

                return studioNames;
            }
            else
            {
                string[] studioNames = new string[studios.Count];
                string addSomeSpace = string.Empty;
                for (int i = 0; i < studios.Count; i++)
                {
                    studioNames[i] = studios[i].Name + addSomeSpace;
                    addSomeSpace += " ";
                }

                return studioNames;    
            }
        }

        /// <summary>
        /// index must be a valid position in studios. The Games null check runs only when studios
        /// is not null. Games X and Y give "-", "X", "Y ".
        /// </summary>
        public static string[] GetGameNames(int index, List<Studio> studios)
        {
            if (studios == null || studios[index].Games == null)
            {
                string[] noDropdownItem = new string[1];
                noDropdownItem[0] = "-";
                return noDropdownItem;
            }
            else
            {
                string[] gameNames = new string[studios[index].Games.Count + 1];
                gameNames[0] = "-";
                string addSomeSpace = string.Empty;
                for (int i = 0; i < studios[index].Games.Count; i++)
                {
                    gameNames[i + 1] = studios[index].Games[i].Name + addSomeSpace;
                    addSomeSpace += " ";
                }
                return gameNames;
            }
        }
    }
}
