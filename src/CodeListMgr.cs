/*
 * Keeps the person list held in memory; CreateList swaps in the given list itself, without copying
 * it.
 */
using irisDataBase;
using System.Collections.Generic;

namespace irisRefactor
{
    /// <summary>
    /// 内存中的虹膜特征码列表
    /// </summary>
    public class CodeListMgr
    {
        public List<Person> CodeList = new List<Person>();

        public void CreateList(List<Person> list)
        {
            CodeList = list;
        }
    }
}
