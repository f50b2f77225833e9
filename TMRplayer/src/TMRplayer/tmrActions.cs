/*
 * Holds one parsed line of an input script, split into tag, script name, submetric or transaction
 * name, action, URL, post data and iframe. parse splits the line on single spaces and chooses
 * fields by token count. Two tokens give a script name and an optional transaction name; four add
 * action and URL; five add post data; six or more add the iframe. The second token has its first
 * and last characters stripped around a comma-separated pair. Fields that a given branch does not
 * set keep whatever value they held before.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TMRplayer
{
    /// <summary>
    /// This is the class that contains the grammar of a line taken from the input script file
    /// This object will need to be parsed and broken down to execute
    /// </summary>
    class tmrActions
    {
       public string str_Scriptname;
       public string str_submetric_name;
       public string str_Action;
       public string str_Url;
       public string str_Tag;
       public string str_TransactionName;
       public string str_PostData;
       public string str_iFrame;
  
        /// <summary>
        /// Constructor
        /// </summary>
       public tmrActions()
        {
            this.str_Action = null;
            this.str_Url = null;
            this.str_PostData = null;
            this.str_iFrame = null;
        }

        /// <summary>
        /// This method will parse the grammar of the input string
        /// </summary>
        /// <param name="instr"> The input string </param>
        /// <returns> Status </returns>
        public int parse(string instr)
        {
            // Splitting on single spaces means consecutive spaces produce empty tokens, which
            // raise the token count and so change which branch runs.
            char[] delimiter = new char[] { ' ' };
            string[] getTokens = instr.Split(delimiter);

            this.str_Tag = getTokens[0];
            // For two tokens, e.g. "T (s,t)" gives tag "T", script "s" and transaction "t".
            // Without a comma only the leading character is removed, so "(s)" becomes script "s)".
            if (getTokens.Length == 2)
            {
                this.str_Tag = getTokens[0];
 
                string str_temp1 = getTokens[1];
                char[] delimiter2 = new char[] { ',' };
                string[] tokens2 = str_temp1.Split(delimiter2);
                this.str_Scriptname = tokens2[0];
                this.str_Scriptname = this.str_Scriptname.Substring(1, this.str_Scriptname.Length - 1);
                if (tokens2.Length > 1)
                {
                    this.str_TransactionName = tokens2[1];
                    this.str_TransactionName = this.str_TransactionName.Remove(this.str_TransactionName.Length - 1);
                }
            }
            else if (getTokens.Length == 4)
            {
                string str_temp1 = getTokens[1];
                char[] delimiter2 = new char[] { ',' };
                string[] tokens2 = str_temp1.Split(delimiter2);
                this.str_Scriptname = tokens2[0];
                this.str_submetric_name = tokens2[1];
                this.str_submetric_name = this.str_submetric_name.Remove(this.str_submetric_name.Length - 1);
                this.str_Scriptname = this.str_Scriptname.Substring(1, this.str_Scriptname.Length - 1);

                                              
                this.str_Action = getTokens[2];
                this.str_Url = getTokens[3];
            }
           
            else if (getTokens.Length == 5)
            {
                string str_temp1 = getTokens[1];
                char[] delimiter2 = new char[] { ',' };
                string[] tokens2 = str_temp1.Split(delimiter2);
                this.str_Scriptname = tokens2[0];
                this.str_submetric_name = tokens2[1];
                this.str_submetric_name = this.str_submetric_name.Remove(this.str_submetric_name.Length - 1);
                this.str_Scriptname = this.str_Scriptname.Substring(1, this.str_Scriptname.Length - 1);

                this.str_Action = getTokens[2];
                this.str_Url = getTokens[3];
                this.str_PostData = getTokens[4];
            }
            else if (getTokens.Length > 5)
            {
                string str_temp1 = getTokens[1];
                char[] delimiter2 = new char[] { ',' };
                string[] tokens2 = str_temp1.Split(delimiter2);
                this.str_Scriptname = tokens2[0];
                this.str_submetric_name = tokens2[1];
                this.str_submetric_name = this.str_submetric_name.Remove(this.str_submetric_name.Length - 1);
                this.str_Scriptname = this.str_Scriptname.Substring(1, this.str_Scriptname.Length - 1);

                this.str_Action = getTokens[2];
                this.str_Url = getTokens[3];
                this.str_PostData = getTokens[4];
                this.str_iFrame = getTokens[5];
            }
      
            // The status is 1 for every input that does not throw. This includes lines with one or
            // three tokens, where only the tag is set.
            return 1;
        }
    }
}
