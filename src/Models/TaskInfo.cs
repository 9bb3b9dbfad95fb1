/*
 * Display model for a task item. FromMapiMessage casts the message's typed item to MapiTask,
 * throwing InvalidCastException for any other item kind, and copies the subject, dates, state and
 * status. GenerateDummyData makes five sample tasks with random values. Date and Time both show
 * the start date.
 */
using Aspose.Email.Mapi;
using System;
using System.Collections.ObjectModel;

namespace BelveNia.Models
{
    public class TaskInfo
    {
        public required string Subject { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime DueDate { get; set; }
        public MapiTaskState State { get; set; }
        public MapiTaskStatus Status { get; set; }
        /// <summary>
        /// True only for the Complete status; State is not consulted.
        /// </summary>
        public bool IsCompleted => Status == MapiTaskStatus.Complete;
        public string Date => StartDate.ToString("d MMM yyyy");
        public string Time => StartDate.ToString("h:mm tt");

        public static TaskInfo FromMapiMessage(MapiMessage mapiMessage)
        {
           var task = (MapiTask)mapiMessage.ToMapiMessageItem();
            var taskInfo = new TaskInfo
            {
                Subject = task.Subject,
                StartDate = task.StartDate,
                DueDate = task.DueDate,
                State = task.State,
                Status = task.Status
            };
            return taskInfo;
        }
        public static ObservableCollection<TaskInfo> GenerateDummyData()
        {
            var random = new Random();
            var tasks = new ObservableCollection<TaskInfo>();

            for (int i = 0; i < 5; i++)
            {
                var task = new TaskInfo
                {
                    Subject = $"Task {i + 1}",
                    StartDate = DateTime.Now.AddDays(random.Next(-10, 10)),
                    DueDate = DateTime.Now.AddDays(random.Next(1, 20)),
                    State = (MapiTaskState)random.Next(0, 5),
                    Status = (MapiTaskStatus)random.Next(0, 5)
                };
                tasks.Add(task);
            }

            return tasks;
        }
    }
}
