/*
 * Stores, reads, pages, counts and removes text rewrite rules through the shared DataContext,
 * mapping between entity and DTO with AutoMapper, and applies one rule to a Vulnerability by
 * reflection. Writes stamp local times on Created and Updated, and reads project straight to DTOs
 * inside the query. Applying a rule copies each rule property except Id that holds a non-default
 * value onto the Vulnerability property of the same name.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.EntityFrameworkCore;
using FenveTix;
using FenveTix.Entities;
using ServiceLayer.DTOs;
using ServiceLayer.Helpers;
using ServiceLayer.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace ServiceLayer.Services
{
    public class TransformTextRewriteService : ITransformTextRewriteService
    {
        private readonly DataContext _dataContext;
        private readonly IMapper _mapper;

        public TransformTextRewriteService(DataContext dataContext, IMapper mapper)
        {
            _dataContext = dataContext;
            _mapper = mapper;
        }

        /// <summary>
        /// Created and Updated get the same local time, and Id is read after saving, so the caller
        /// receives a key the database assigns.
        /// </summary>
        public async Task<int> AddAsync(TransformTextRewriteDto dto)
        {
            TransformTextRewrite textRewrite = new TransformTextRewrite();
            _mapper.Map(dto, textRewrite);
            textRewrite.Updated = DateTime.Now;
            textRewrite.Created = DateTime.Now;

            await _dataContext.TransformTextRewrites.AddAsync(textRewrite);
            await _dataContext.SaveChangesAsync();

            return textRewrite.Id;
        }

        /// <summary>
        /// Only the DTO's Id is used; when no row has it, nothing is written and the result is
        /// false.
        /// </summary>
        public async Task<bool> DeleteAsync(TransformTextRewriteDto dto)
        {
            var textRewrite = await _dataContext.TransformTextRewrites.Where(x => x.Id == dto.Id).FirstOrDefaultAsync();
            if (textRewrite != null)
            {
                _dataContext.TransformTextRewrites.Remove(textRewrite);
                await _dataContext.SaveChangesAsync();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sorting comes before Skip and Take so each page is cut from the sorted order, and
        /// ProjectTo turns the mapping into the query's select list.
        /// </summary>
        public async Task<List<TransformTextRewriteDto>> GetAsync(PaginationAndSortingParameters paginationAndSortingParameters)
        {
            return await _dataContext.TransformTextRewrites.Select(x => x)
                    .SortColumns(paginationAndSortingParameters.SortColumn, paginationAndSortingParameters.SortDirection)
                    .Skip(paginationAndSortingParameters.Skip).Take(paginationAndSortingParameters.PageSize)
                    .ProjectTo<TransformTextRewriteDto>(_mapper.ConfigurationProvider)
                    .ToListAsync();
        }

        public async Task<TransformTextRewriteDto> GetAsync(int id)
        {
            return await _dataContext.TransformTextRewrites
                .Where(x => x.Id == id).ProjectTo<TransformTextRewriteDto>(_mapper.ConfigurationProvider)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// FirstAsync throws InvalidOperationException when no row has the Id. The returned number
        /// is the count of rows written by SaveChangesAsync.
        /// </summary>
        public async Task<int> UpdateAsync(TransformTextRewriteDto dto)
        {
            var textRewrite = await _dataContext.TransformTextRewrites.Where(x => x.Id == dto.Id).FirstAsync();
            _mapper.Map(dto, textRewrite);
            textRewrite.Updated = DateTime.Now;
            _dataContext.TransformTextRewrites.Update(textRewrite);
            return await _dataContext.SaveChangesAsync();
        }

        public async Task<int> CountAsync()
        {
            return await _dataContext.TransformTextRewrites.CountAsync();
        }

        /// <summary>
        /// Skips Id by case-insensitive name and skips values IsDefaultValue treats as unset, as
        /// well as properties Vulnerability lacks or cannot write. Created and Updated are rule
        /// properties too, so they are copied whenever Vulnerability has writable properties with
        /// those names. A type mismatch makes SetValue throw. The result is always true.
        /// </summary>
        public bool ApplyTextRewriteToVulnerability(TransformTextRewrite textRewrite, Vulnerability vulnerability)
        {
            PropertyInfo[] textReWritePropertyInfos = typeof(TransformTextRewrite).GetProperties();
            foreach (var textReWritePropertyInfo in textReWritePropertyInfos)
            {
                if (!string.Equals(textReWritePropertyInfo.Name, "Id", StringComparison.CurrentCultureIgnoreCase))
                {
                    var textReWriteValue = textReWritePropertyInfo.GetValue(textRewrite);
                    if (textReWriteValue != null && (!IsDefaultValue(textReWriteValue, textReWritePropertyInfo.PropertyType)))
                    {
                        var vulnerabilityPropertyInfo = typeof(Vulnerability).GetProperty(textReWritePropertyInfo.Name);
                        if (vulnerabilityPropertyInfo != null && vulnerabilityPropertyInfo.CanWrite)
                        {
                            vulnerabilityPropertyInfo.SetValue(vulnerability, textReWriteValue);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Null or empty strings count as unset, and so do value types equal to their zero value,
        /// such as 0, false or DateTime.MinValue. For a nullable property CreateInstance returns
        /// null, so a stored 0 counts as set and is copied.
        /// </summary>
        private bool IsDefaultValue(object value, Type type)
        {
            if (type == typeof(string))
            {
                return string.IsNullOrEmpty((string)value);
            }
            if (type.IsValueType)
            {
                return value.Equals(Activator.CreateInstance(type));
            }
            return value == null;
        }
    }
}
