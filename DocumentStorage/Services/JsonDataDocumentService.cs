/*
 * Stores JSON payloads in FreeSql tables through the base repository's _fsql, with the pair of
 * Name and Tag identifying each document. Create and Update both require a non-blank Name and Tag,
 * then call Exists on the same dto. Create refuses a pair that already exists, and Update requires
 * that it exists. Update rewrites only Data, so Name and Tag never change after creation. GetList
 * and Delete treat name and tag as optional filters joined with AND. Get and Exists require both.
 */
using DocumentStorage;
using DocumentStorage.Documents;
using DocumentStorage.Dto;
using DocumentStorage.Repository;
using FreeSql;
using System.Data;

namespace Scada.Web.Services;

public class JsonDataDocumentService : GenericDocumentRepository<JsonDataDocument>
{
    public JsonDataDocumentService(DocumentContext context) : base(context)
    {
    }

    /// <summary>
    /// 创建Json数据文档 
    /// </summary>
    /// <param name="dto"></param>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    /// <exception cref="DuplicateNameException"></exception>
    public void Create(JsonDataDto dto)
    {
        if (dto is null)
            throw new ArgumentNullException(nameof(dto), "The payload 'dto' cannot be null.");

        if (string.IsNullOrWhiteSpace(dto.Name))
            throw new ArgumentException("The 'Name' is required.", nameof(dto.Name));

        if (string.IsNullOrWhiteSpace(dto.Tag))
            throw new ArgumentException("The 'Tag' is required.", nameof(dto.Tag));

        // Exists receives the JsonDataDto itself and applies its own blank checks to Name and Tag,
        // which have already passed here.
        if (Exists(dto))
            throw new DuplicateNameException(
                $"A document with the same name and tag already exists. Name='{dto.Name}', Tag='{dto.Tag}'.");

        _fsql.Insert(new JsonDataDocument
                     {
                         Name = dto.Name,
                         Tag = dto.Tag,
                         Data = dto.Data
                     })
             .ExecuteAffrows();
    }

    /// <summary>
    /// 删除Json数据文档
    /// </summary>
    /// <param name="dto"></param>
    /// <exception cref="NotSupportedException"></exception>
    public void Delete(JsonDataQueryDto dto)
    {
        // A null dto is not checked here, so it fails on the property access rather than with an
        // ArgumentException.
        if (string.IsNullOrWhiteSpace(dto.Name) && string.IsNullOrWhiteSpace(dto.Tag))
            throw new NotSupportedException("At least one of 'name' or 'tag' must be provided to delete.");

        var deleter = _fsql.Delete<JsonDataDocument>();

        // The filters combine with AND. Name "a" alone deletes "a" under every tag, and Name "a"
        // with Tag "t" deletes only that pair. A blank value adds no filter.
        if (!string.IsNullOrWhiteSpace(dto.Name))
            deleter = deleter.Where(x => x.Name == dto.Name);

        if (!string.IsNullOrWhiteSpace(dto.Tag))
            deleter = deleter.Where(x => x.Tag == dto.Tag);

        // The affected row count is discarded, so a delete that matches nothing completes without
        // error.
        deleter.ExecuteAffrows();
    }

    /// <summary>
    /// 更新Json数据文档
    /// </summary>
    /// <param name="dto"></param>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    /// <exception cref="KeyNotFoundException"></exception>
    public void Update(JsonDataDto dto)
    {
        if (dto is null)
            throw new ArgumentNullException(nameof(dto), "The payload 'dto' cannot be null.");

        if (string.IsNullOrWhiteSpace(dto.Name))
            throw new ArgumentException("The 'Name' is required.", nameof(dto.Name));

        if (string.IsNullOrWhiteSpace(dto.Tag))
            throw new ArgumentException("The 'Tag' is required.", nameof(dto.Tag));

        if (!Exists(dto))
            throw new KeyNotFoundException(
                $"The specified document was not found. Name='{dto.Name}', Tag='{dto.Tag}'.");

        // Only Data is set. The Where repeats the key that Exists has just confirmed.
        _fsql.Update<JsonDataDocument>()
             .Where(x => x.Name == dto.Name && x.Tag == dto.Tag)
             .Set(x => x.Data, dto.Data)
             .ExecuteAffrows();
    }

    /// <summary>
    /// 判断Json数据文档是否存在
    /// </summary>
    /// <param name="dto"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentException"></exception>
    public bool Exists(JsonDataQueryDto dto)
    {
        var name = dto.Name;
        var tag = dto.Tag;
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentException("The 'name' cannot be null or whitespace.", nameof(name));

        if (string.IsNullOrWhiteSpace(tag))
            throw new ArgumentException("The 'tag' cannot be null or whitespace.", nameof(tag));

        // Any() reports only whether a match exists and does not load the row.
        return _fsql.Select<JsonDataDocument>()
                    .Where(x => x.Name == name && x.Tag == tag)
                    .Any();
    }

    /// <summary>
    /// 获取Json数据文档列表
    /// </summary>
    /// <param name="name"></param>
    /// <param name="tag"></param>
    public List<JsonDataDto> GetList(string? name, string? tag)
    {
        var select = _fsql.Select<JsonDataDocument>();

        // Blank or null arguments add no filter. GetList(null, null) returns every document, and
        // GetList("a", null) returns "a" under all tags.
        if (!string.IsNullOrWhiteSpace(name))
            select = select.Where(x => x.Name == name);

        if (!string.IsNullOrWhiteSpace(tag))
            select = select.Where(x => x.Tag == tag);

        var list = select.ToList();

        return list.Select(x => new JsonDataDto
                       {
                           Name = x.Name,
                           Tag = x.Tag,
                           Data = x.Data
                       })
                   .ToList(); // 投影为 DTO
    }

    /// <summary>
    /// 获取
    /// </summary>
    /// <param name="dto"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentException"></exception>
    /// <exception cref="KeyNotFoundException"></exception>
    public JsonDataDto Get(JsonDataQueryDto dto)
    {
        var name = dto.Name;
        var tag = dto.Tag;
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentException("The 'name' cannot be null or whitespace.", nameof(name));

        if (string.IsNullOrWhiteSpace(tag))
            throw new ArgumentException("The 'tag' cannot be null or whitespace.", nameof(tag));

        // If no row matches, entity is null and the check below turns that into a
        // KeyNotFoundException.
        var entity = _fsql.Select<JsonDataDocument>()
                          .Where(x => x.Name == name && x.Tag == tag)
                          .First();

        if (entity is null)
            throw new KeyNotFoundException(
                $"The specified document was not found. Name='{name}', Tag='{tag}'.");

        return new JsonDataDto
               {
                   Name = entity.Name,
                   Tag = entity.Tag,
                   Data = entity.Data
               };
    }
}
