// Stand-in for nopCommerce's Nop.Services.Topics: topics and topic templates over their tables.
using Nop.Core.Domain.Topics;
using Nop.Data;

namespace Nop.Services.Topics;

public interface ITopicService
{
    Task<Topic> GetTopicByIdAsync(int topicId);

    Task InsertTopicAsync(Topic topic);

    Task UpdateTopicAsync(Topic topic);

    Task DeleteTopicAsync(Topic topic);
}

public interface ITopicTemplateService
{
    Task<IList<TopicTemplate>> GetAllTopicTemplatesAsync();
}

public class TopicService : ITopicService
{
    protected readonly IRepository<Topic> _topicRepository;

    public TopicService(IRepository<Topic> topicRepository)
    {
        _topicRepository = topicRepository;
    }

    public virtual async Task<Topic> GetTopicByIdAsync(int topicId) => await _topicRepository.GetByIdAsync(topicId);

    public virtual async Task InsertTopicAsync(Topic topic) => await _topicRepository.InsertAsync(topic);

    public virtual async Task UpdateTopicAsync(Topic topic) => await _topicRepository.UpdateAsync(topic);

    public virtual async Task DeleteTopicAsync(Topic topic) => await _topicRepository.DeleteAsync(topic);
}

public class TopicTemplateService : ITopicTemplateService
{
    protected readonly IRepository<TopicTemplate> _topicTemplateRepository;

    public TopicTemplateService(IRepository<TopicTemplate> topicTemplateRepository)
    {
        _topicTemplateRepository = topicTemplateRepository;
    }

    /// <summary>
    /// Orders by Id only, while nopCommerce's orders by DisplayOrder first.
    /// </summary>
    public virtual async Task<IList<TopicTemplate>> GetAllTopicTemplatesAsync() =>
        await _topicTemplateRepository.Table.OrderBy(t => t.Id).ToListAsync();
}
