/*
 * Holds the root object for the managers; it stays null until something sets it.
 */
using UnityEngine;

namespace MMO
{
    public static class UMainData
    {
        // 管理器根节点
        public static GameObject keepme = null;
    }
}
