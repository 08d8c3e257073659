/*
 * Checks that two Copy calls on one PCC3_Block definition each give a UniqueID that differs from
 * the definition's and from the other copy's.
 */
using System;
using DraveZa_Library;

namespace VelvaVio.Tests.DraveZaLibrary
{
    public class PCC3_BlockTests
    {
        [Fact]
        public void CopiesOfAReadDefinitionGetTheirOwnUniqueIDs()
        {
            PCC3_Block definition = new PCC3_Block("PID");
            Guid definitionID = definition.UniqueID;

            PCC3_Block first = definition.Copy();
            PCC3_Block second = definition.Copy();

            Assert.NotEqual(definitionID, first.UniqueID);
            Assert.NotEqual(first.UniqueID, second.UniqueID);
        }
    }
}
