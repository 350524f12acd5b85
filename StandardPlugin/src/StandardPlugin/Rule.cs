/*
 * Represents one logic rule part as three fixed strings: a display label, a field-expression
 * definition, and sample text. Two rules are equal when all three strings match exactly, and the
 * hash code comes from the same three, so equal rules hash alike. Static helpers compare single
 * rules and whole arrays element by element in order.
 */
using System;

namespace StandardPlugin
{
    /// <summary>
    /// ロジックルールの部品一つを表すクラス
    /// </summary>
    public class Rule:IEquatable<Rule>
    {

        string label = "";
        string definition = "";
        string sample = "";

        public override string ToString()
        {
 	        // The label alone is the rule's text form.
 	        return label;
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="label">ロジックルールに部品として表示する場合の見出し</param>
        /// <param name="definition">ロジックのフィールド式として表現した文字列</param>
        /// <param name="sample">サンプルテキスト</param>
        public Rule(string label, string definition, string sample)
        {
            this.label = label;
            this.definition = definition;
            this.sample = sample;
        }

        public string Label
        {
            get{return label;}
        }

        public string Definition
        {
            get{return definition;}
        }

        public string Sample
        {
            get{return sample;}
        }

        #region IEquatable<Rule> メンバ

        /// <summary>
        /// String == compares by value, so separately built rules with the same text are equal;
        /// other must be non-null because its fields are read directly.
        /// </summary>
        public bool Equals(Rule other)
        {
            if (this.label == other.label &&
                this.sample == other.sample &&
                this.definition == other.definition)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Built from the same three strings as Equals, so equal rules hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            // Joining with newlines keeps ("ab","c","") and ("a","bc","") apart, giving "ab\nc\n"
            // and "a\nbc\n" instead of one shared string.
            return (label + "\n" + definition + "\n" + sample).GetHashCode();
        }

        #endregion

        static public bool IsEqualsRule(Rule a, Rule b)
        {
            if (a.label == b.label
                && a.sample == b.sample
                && a.definition == b.definition)
            {
                return true;
            }
            else return false;
        }
        /// <summary>
        /// True when both arrays have the same length and every pair at the same index matches, so
        /// order matters, two empty arrays are equal, and differing lengths are unequal; both
        /// arrays must be non-null.
        /// </summary>
        static public bool IsEqulStringRule(Rule[] a, Rule[] b)
        {
            bool it = true;

            if(a.Length == b.Length){
                if(a.Length>0){
                    for(int i=0; i<a.Length; i++)
                    {
                        if( !IsEqualsRule(a[i], b[i]) )
                        {
                            it = false;
                            break;
                        }
                    }
                }
            }else{
                it = false;
            }
            
            return it;
        }
    }
}
