using System;

namespace Calvetix.XB.Epma.Base
{
    /// <summary>
    /// プロパティクラスであることを示す属性です。
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PropsClassAttribute : Attribute
    {
    }

    /// <summary>
    /// プロパティクラスの項目列挙型であることを示す属性です。
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public sealed class PropsEnumAttribute : Attribute
    {
    }

    /// <summary>
    /// 項目が一つの値を持つことを示し、その型を指定する属性です。
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PropItemAttribute : Attribute
    {
        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        /// <param name="itemType">値の型を指定します。</param>
        public PropItemAttribute(Type itemType)
        {
            this.ItemType = itemType;
        }

        /// <summary>
        /// 値の型を取得します。
        /// </summary>
        public Type ItemType { get; private set; }
    }

    /// <summary>
    /// 項目がリストであることを示し、要素の型を指定する属性です。
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PropListAttribute : Attribute
    {
        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        /// <param name="itemType">リスト要素の型を指定します。</param>
        public PropListAttribute(Type itemType)
        {
            this.ItemType = itemType;
        }

        /// <summary>
        /// リスト要素の型を取得します。
        /// </summary>
        public Type ItemType { get; private set; }
    }
}
