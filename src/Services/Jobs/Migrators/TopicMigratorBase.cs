using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using Nop.Core.Domain.Topics;
using Nop.Data;
using Nop.Services.Topics;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs.Migrators;

/// <summary>
/// Base of the steps that load OpenCart pages into nopCommerce topics.
/// </summary>
public abstract class TopicMigratorBase : EntityMigratorBase
{
    protected readonly IRepository<Topic> _topicRepository;
    protected readonly ITopicService _topicService;
    protected readonly ITopicTemplateService _topicTemplateService;

    protected TopicMigratorBase(MigrationServices services, IRepository<Topic> topicRepository,
        ITopicService topicService, ITopicTemplateService topicTemplateService) : base(services)
    {
        _topicRepository = topicRepository;
        _topicService = topicService;
        _topicTemplateService = topicTemplateService;
    }

    /// <summary>The topic with this system name that no map owns yet, or null.</summary>
    protected async Task<Topic> GetUnmappedTopicAsync(string systemName)
    {
        foreach (var topic in await _topicRepository.Table.Where(topic => topic.SystemName == systemName).ToListAsync())
            if (await _services.MapService.GetByNopIdAsync(null, OpenCartEntityType.Information, topic.Id) == null)
                return topic;

        return null;
    }

    /// <summary>The system name, suffixed with a number when another topic already has it.</summary>
    protected async Task<string> GetUniqueSystemNameAsync(string systemName, int topicId)
    {
        var unique = systemName;
        for (var i = 2; await _topicRepository.Table.AnyAsync(topic => topic.SystemName == unique && topic.Id != topicId); i++)
            unique = $"{systemName}-{i}";

        return unique;
    }

    /// <summary>The template of the settings, else the first topic template.</summary>
    protected async Task<int> GetTopicTemplateIdAsync(MigrationContext context)
    {
        if (context.Settings.TopicTemplateId > 0)
            return context.Settings.TopicTemplateId;

        return await context.GetOrAddAsync("TopicTemplateId",
            async () => (await _topicTemplateService.GetAllTopicTemplatesAsync()).FirstOrDefault()?.Id ?? 0);
    }
}
