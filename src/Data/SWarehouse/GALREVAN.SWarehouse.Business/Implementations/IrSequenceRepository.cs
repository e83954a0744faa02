/*
 * Issues the next formatted number for the sequence row whose Code matches: it adds the row's
 * increment to its counter, saves the change, and builds the result from the prefix, the
 * zero-padded counter and the suffix. Each call uses up one number.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using GALREVAN.Framework.Business;
using GALREVAN.SWarehouse.Entities;
using System.ComponentModel.DataAnnotations;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Business.Interfaces;
using GALREVAN.Framework.Services;

namespace GALREVAN.SWarehouse.Business.Implementations
{
    public class IrSequenceRepository : IIrSequenceRepository
    {
        private readonly WarehouseDbContext _dataContext;
        private readonly ICacheService _cacheService;

        public IrSequenceRepository(WarehouseDbContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        public async Task<string> GetAndUpdateSequence(string code)
        {
            var sequence = _dataContext.IrSequences.Where(s => s.Code.Equals(code)).FirstOrDefault();
            sequence.NumberNext = sequence.NumberNext + sequence.NumberIncrement;
            await _dataContext.SaveChangesAsync();
            // The number returned is the counter after the increment. For example, with NumberNext
            // 41, NumberIncrement 1, Padding null (so width 5), prefix "IR" and no suffix, the row
            // becomes 42 and the result is "IR00042".
            return sequence.Prefix + sequence.NumberNext.ToString().PadLeft(sequence.Padding.HasValue ? sequence.Padding.Value : 5, '0') + sequence.Suffix;
        }
    }

}
