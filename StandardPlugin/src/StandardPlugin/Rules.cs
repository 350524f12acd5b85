/*
 * Names an ordered array of Rule parts; two sets are equal when their names match and their arrays
 * match rule by rule in order.
 */
using System;

namespace StandardPlugin
{
    /// <summary>
    /// 名前付きのロジックルールの集合を表すクラス
    /// </summary>
    public class Rules:IEquatable<Rules>
    {
        Rule[] ruls;

        public override string ToString()
        {
 	        return name;
        }

        string name = "";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="name">ロジック名</param>
        /// <param name="ruls">ルールの配列</param>
        public Rules(string name, Rule[] ruls)
        {
            this.name = name;
            // The array is stored as given, so later changes to it by the caller show through
            // Ruls.
            this.ruls = ruls;
        }

        public string Name
        {
            get{return name;}
        }

        public Rule[] Ruls
        {
            get{return ruls;}
        }

        #region IEquatable<Rules> メンバ

        /// <summary>
        /// Explicit implementation: calling Equals with a Rules argument on a Rules variable
        /// resolves to object.Equals, so this runs only through IEquatable&lt;Rules&gt;.
        /// </summary>
        bool IEquatable<Rules>.Equals(Rules other)
        {
            if (this.name == other.name && Rule.IsEqulStringRule(this.ruls, other.ruls))
            {
                return true;
            }
            else return false;
        }

        #endregion
    }
}
